/*
 * Shared constants of the goods classifier: the group number range, the '.' separator of tree
 * paths used by ClassifierTreeNode, the root node id and name, and the two tree ids.
 */
namespace BraroZo.Controls
{
    public sealed class ClassifierConsts
    {
        public const int GroupMax = 9999;
        public const int GroupMin = 1;
        public const int InvalidId = -1;
        public const char LevelDelimiter = '.';
        public const int LevelMax = 20;
        public const int NormalizedLevelLength = 4;
        public const int RootId = 0;
        public const string RootName = "Все";
        public const string RootTree = "#";

        public const int ClassifierTreeID = 0;
        public const int MatrixTreeID = 1;
    }
}
