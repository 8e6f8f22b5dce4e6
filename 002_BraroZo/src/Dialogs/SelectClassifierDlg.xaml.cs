/*
 * Lets the user pick classifier sections whose goods are loaded before work on a task starts. On
 * first appearance it requests the classifier over the model's connection, builds a parent/child
 * tree from the sections' dotted path strings and adds the root nodes to the ClassifTree control.
 * OK passes (true, distinct paths of the selected nodes) to the owner's handler, while the
 * on-screen back button and the hardware back key pass (false, null). The page never navigates
 * away itself; closing it is left to whoever handles the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroZo.Controls;
using BraroZo.Https;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Model
{
    /// <summary>
    /// Выбор разделов классификатора, товары которых загружаются до начала работы с заданием.
    /// Результат: (true, пути разделов) или (false, null) - отказ; окно закрывает владелец.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectClassifierDlg : ContentPage
    {
        readonly EventHandler<Tuple<bool, List<string>>> _onSelectHandler;
        /// <summary>
        /// Guards against repeated loading: OnAppearing runs each time the page becomes visible
        /// again, and without this flag the request would repeat and every root would be added to
        /// the tree a second time.
        /// </summary>
        bool _isLoaded;

        BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public MainModel MainModel { get; private set; }

        public SelectClassifierDlg(MainModel model, EventHandler<Tuple<bool, List<string>>> onSelectHandler)
        {
            MainModel = model;
            _onSelectHandler = onSelectHandler;
            InitializeComponent();

            TopStack.BackgroundColor = BaseControl.HeadTaskColor;
            btBack.BackgroundColor = Color.Transparent;
            btBack.ImageSource = BaseControl.BorderWidth == 1 ? "BackWS.png" : "BackW.png";
            lbInfo.TextColor = BaseControl.ColorMustard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // классификатор читается один раз, при первом показе
            if (_isLoaded)
            {
                return;
            }
            // Set before the request starts, so an appearance while the request is still running
            // does not start another one.
            _isLoaded = true;
            HTTPReq_GetClassifier.GetClassifier(MainModel.Connection, (sndr, ev) =>
            {
                // A null result is ignored and the tree simply stays empty.
                if (ev != null)
                {
                    FillTree(ev);
                }
            });
        }

        /// <summary>
        /// Дерево по путям разделов: "1", "1.2", "1.2.5"
        /// </summary>
        void FillTree(DataCardClass[] classes)
        {
            // Maps each raw path to its node so a child can find its parent by the path prefix.
            var nodes = new Dictionary<string, ClassifierTreeNode>();
            var roots = new List<ClassifierTreeNode>();
            // родитель при сортировке по пути идёт раньше потомков
            foreach (var item in classes.Where(c => !string.IsNullOrEmpty(c.tree)).OrderBy(c => c.normtree ?? c.tree, StringComparer.Ordinal))
            {
                var node = new ClassifierTreeNode(item.cardclass_id, item.title, item.tree);
                // A duplicate path replaces the earlier map entry, so later children attach to the
                // last node with that path.
                nodes[item.tree] = node;
                int pos = item.tree.LastIndexOf(ClassifierConsts.LevelDelimiter);
                // For "1.2.5" the last delimiter gives the parent key "1.2". A path with no
                // delimiter (pos -1), one that starts with the delimiter, or one whose parent is
                // absent becomes a root.
                if (pos > 0 && nodes.TryGetValue(item.tree.Substring(0, pos), out var parent))
                {
                    parent.Nodes.Add(node);
                }
                else
                {
                    roots.Add(node);
                }
            }
            // узлы на экране строятся по готовому дереву (значок раскрытия зависит от потомков)
            foreach (var root in roots)
            {
                ClassifTree.AddNode(new ClassifTreeNode(ClassifTree, root));
            }
        }

        void OnOK(object sender, EventArgs e)
        {
            // без разделов задание открывается без загрузки товаров (TaskViewDlg)
            var trees = ClassifTree.SelectedNodes.Select(n => n.Node.Tree).Distinct().ToList();
            _onSelectHandler(this, new Tuple<bool, List<string>>(true, trees));
        }

        void OnBack(object sender, EventArgs e)
        {
            _onSelectHandler(this, new Tuple<bool, List<string>>(false, null));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBack(this, EventArgs.Empty);
            // Returning true suppresses the default back navigation, so only the owner's handler
            // decides how the page closes.
            return true;
        }
    }
}
