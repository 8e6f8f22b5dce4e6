/*
 * Holds one settable path string and has no other behaviour.
 */
namespace BraroZo
{
    public class Smt_Insertions
    {
        public string path { get; set; }
    }
}
