// Stand-in for the ObjectListView control library, which no registry here serves. It holds only
// the members that Myft calls, written from those callers, on plain WinForms list views: lists and
// a tree of model objects, dragging the selected models, and drop sinks that hand them on.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate bool CanExpandGetterDelegate(object model);
    public delegate IEnumerable ChildrenGetterDelegate(object model);

    public enum DropTargetLocation
    {
        None,
        Background,
        AboveItem,
        BelowItem
    }

    /// <summary>
    /// A column whose cell text comes from its aspect getter.
    /// </summary>
    public class OLVColumn : ColumnHeader
    {
        public AspectGetterDelegate AspectGetter;
    }

    /// <summary>
    /// A row, and the model object that it shows.
    /// </summary>
    public class OLVListItem : ListViewItem
    {
        public object RowObject;
    }

    /// <summary>
    /// A details list with one row a model object.
    /// </summary>
    public class ObjectListView : ListView
    {
        protected ArrayList m_objects = new ArrayList();
        private ArrayList m_selectionAtRest = new ArrayList();
        private RearrangingDropSink m_dropSink;

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
        }

        /// <summary>
        /// When true, dragging a row drags the selected models.
        /// </summary>
        public bool IsSimpleDragSource { get; set; }

        /// <summary>
        /// The sink hears this list's drag events.
        /// </summary>
        public RearrangingDropSink DropSink
        {
            get { return m_dropSink; }
            set
            {
                m_dropSink = value;
                m_dropSink.ListView = this;
                AllowDrop = true;
                DragEnter += m_dropSink.Over;
                DragOver += m_dropSink.Over;
                DragDrop += m_dropSink.Drop;
            }
        }

        public ArrayList SelectedObjects
        {
            get
            {
                ArrayList models = new ArrayList();
                foreach (OLVListItem item in SelectedItems)
                    models.Add(item.RowObject);
                return models;
            }
        }

        public void SetObjects(ICollection models)
        {
            m_objects = new ArrayList(models);
            BuildList();
        }

        public void AddObjects(ICollection models)
        {
            m_objects.AddRange(models);
            BuildList();
        }

        public void RemoveObjects(ICollection models)
        {
            foreach (object model in models)
                m_objects.Remove(model);
            BuildList();
        }

        public void SelectObject(object model, bool setFocus)
        {
            foreach (OLVListItem item in Items)
                item.Selected = item.RowObject == model;
            if (setFocus)
                Focus();
        }

        /// <summary>
        /// Makes the rows anew from the model objects.
        /// </summary>
        protected internal virtual void BuildList()
        {
            BeginUpdate();
            Items.Clear();
            foreach (object model in m_objects)
                Items.Add(MakeItem(model, 0));
            EndUpdate();
        }

        /// <summary>
        /// A row whose first cell is indented by its depth in a tree.
        /// </summary>
        protected OLVListItem MakeItem(object model, int depth)
        {
            OLVListItem item = new OLVListItem();
            item.RowObject = model;
            foreach (OLVColumn column in Columns)
            {
                string text = Convert.ToString(column.AspectGetter(model));
                if (column.Index == 0)
                    item.Text = new string(' ', 4 * depth) + text;
                else
                    item.SubItems.Add(text);
            }
            return item;
        }

        /// <summary>
        /// Mono's list keeps only the pressed row of a multiple selection, so the selection as it
        /// was while no button was down is kept for a drag that starts on one of its rows.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (MouseButtons == MouseButtons.None)
                m_selectionAtRest = SelectedObjects;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_selectionAtRest = SelectedObjects;
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (!IsSimpleDragSource)
                return;
            if (m_selectionAtRest.Contains(((OLVListItem)e.Item).RowObject))
            {
                foreach (OLVListItem item in Items)
                    item.Selected = m_selectionAtRest.Contains(item.RowObject);
            }
            DoDragDrop(new DataObject(typeof(ObjectListView).FullName, this), DragDropEffects.Move);
        }
    }

    /// <summary>
    /// A list whose rows are the roots and, under each, its children, every branch open.
    /// </summary>
    public class TreeListView : ObjectListView
    {
        private IEnumerable m_roots = new ArrayList();
        private Hashtable m_parents = new Hashtable();

        public CanExpandGetterDelegate CanExpandGetter;
        public ChildrenGetterDelegate ChildrenGetter;

        public IEnumerable Roots
        {
            set
            {
                m_roots = value;
                BuildList();
            }
        }

        /// <summary>
        /// The model of the row above this one in the tree, or null for a root.
        /// </summary>
        public object GetParent(object model)
        {
            return m_parents[model];
        }

        protected internal override void BuildList()
        {
            BeginUpdate();
            Items.Clear();
            m_parents.Clear();
            AddBranch(m_roots, null, 0);
            EndUpdate();
        }

        private void AddBranch(IEnumerable models, object parent, int depth)
        {
            foreach (object model in models)
            {
                m_parents[model] = parent;
                Items.Add(MakeItem(model, depth));
                if (CanExpandGetter(model))
                    AddBranch(ChildrenGetter(model), model, depth + 1);
            }
        }
    }

    /// <summary>
    /// What is dropped, from where, and where on the list it lands.
    /// </summary>
    public class ModelDropEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public DragDropEffects Effect { get; set; }
        public DropTargetLocation DropTargetLocation { get; set; }
        public ObjectListView SourceListView { get; set; }
        public IList SourceModels { get; set; }
        public OLVListItem DropTargetItem { get; set; }
        public ObjectListView ListView { get; set; }

        /// <summary>
        /// Shows the models' new state in the list they came from and in this one.
        /// </summary>
        public void RefreshObjects()
        {
            SourceListView.BuildList();
            ListView.BuildList();
        }
    }

    /// <summary>
    /// Hears a list's drag events: asks OnModelCanDrop while the pointer moves, and on an allowed
    /// drop calls RearrangeModels.
    /// </summary>
    public abstract class RearrangingDropSink
    {
        private bool m_acceptDropsFromOtherLists = true;

        public RearrangingDropSink()
        {
        }

        public RearrangingDropSink(bool acceptDropsFromOtherLists)
        {
            m_acceptDropsFromOtherLists = acceptDropsFromOtherLists;
        }

        public ObjectListView ListView { get; set; }

        /// <summary>
        /// Refuses what is not a list's models, and models of another list unless the sink accepts
        /// them; anything else may be moved here.
        /// </summary>
        protected virtual void OnModelCanDrop(ModelDropEventArgs args)
        {
            if (args.SourceListView == null || (args.SourceListView != ListView && !m_acceptDropsFromOtherLists))
            {
                args.Effect = DragDropEffects.None;
                args.DropTargetLocation = DropTargetLocation.None;
                args.Handled = true;
            }
            else
                args.Effect = DragDropEffects.Move;
        }

        public abstract void RearrangeModels(ModelDropEventArgs args);

        public void Over(object sender, DragEventArgs e)
        {
            e.Effect = MakeArgs(e).Effect;
        }

        public void Drop(object sender, DragEventArgs e)
        {
            ModelDropEventArgs args = MakeArgs(e);
            if (args.Effect != DragDropEffects.None)
                RearrangeModels(args);
        }

        /// <summary>
        /// The target is above or below the row under the pointer, by the half of the row it is in,
        /// or the background where no row is.
        /// </summary>
        private ModelDropEventArgs MakeArgs(DragEventArgs e)
        {
            ModelDropEventArgs args = new ModelDropEventArgs();
            args.ListView = ListView;
            args.SourceListView = e.Data.GetData(typeof(ObjectListView).FullName) as ObjectListView;
            args.SourceModels = args.SourceListView == null ? new ArrayList() : args.SourceListView.SelectedObjects;
            Point point = ListView.PointToClient(new Point(e.X, e.Y));
            args.DropTargetItem = ListView.GetItemAt(point.X, point.Y) as OLVListItem;
            if (args.DropTargetItem == null)
                args.DropTargetLocation = DropTargetLocation.Background;
            else if (point.Y < args.DropTargetItem.Bounds.Top + args.DropTargetItem.Bounds.Height / 2)
                args.DropTargetLocation = DropTargetLocation.AboveItem;
            else
                args.DropTargetLocation = DropTargetLocation.BelowItem;
            OnModelCanDrop(args);
            return args;
        }
    }
}
