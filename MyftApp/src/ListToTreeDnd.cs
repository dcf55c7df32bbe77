/*
 * Handles drops of status objects onto a tree list view of categories and moves each dropped
 * status into a category. OnModelCanDrop lets the base sink adjust the target first. It then
 * refuses any drag that carries a non-status model, or that lands on the background from another
 * list. Once a drop is accepted, RearrangeModels finds a category id from the target row or its
 * parent. It writes that id into each status, saves it through DBStatus.Modify, and refreshes the
 * rows, the source list and the form's count.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyftApp
{
    public class ListToTreeDnd : BrightIdeasSoftware.RearrangingDropSink
    {
        /// <summary>
        /// Form whose RefreshCount runs after each drop; the parameterless constructor leaves it
        /// null, and then the refresh is skipped.
        /// </summary>
        private Main m_form;
        public ListToTreeDnd()
        {
        }
        public ListToTreeDnd(Main form, bool acceptDropsFromOtherLists)
            : base(acceptDropsFromOtherLists)
        {
            m_form = form;
        }

        protected override void OnModelCanDrop(BrightIdeasSoftware.ModelDropEventArgs args)
        {
            // Be sure to call the base method so that the drop target is adjusted
            // according to the rules of this sink
            base.OnModelCanDrop(args);
            // A base rule has already settled this drop, so the checks below are not applied.
            if (args.Handled) return;

            // Move is the default; the checks below can only lower it to None.
            args.Effect = DragDropEffects.Move;

            // Don't allow drop on background
            if (args.DropTargetLocation == BrightIdeasSoftware.DropTargetLocation.Background &&
              args.SourceListView != this.ListView)
            {
                args.Effect = DragDropEffects.None;
                args.DropTargetLocation = BrightIdeasSoftware.DropTargetLocation.None;
            }

            ArrayList dragObjects = args.SourceModels as ArrayList;
            if (dragObjects != null)
            {
                foreach (Object dragObject in dragObjects)
                {
                    // One non-status model rejects the whole drag; the loop keeps running, but the
                    // result stays None.
                    if (!(dragObject is MyftCore.MyftStatus))
                    {
                        args.Effect = DragDropEffects.None;
                        args.DropTargetLocation = BrightIdeasSoftware.DropTargetLocation.None;
                    }
                }
            }
        }

        public override void RearrangeModels(BrightIdeasSoftware.ModelDropEventArgs args)
        {
            // Only drops above or below a row move anything; every other target location leaves
            // the models untouched.
            switch (args.DropTargetLocation)
            {
                case BrightIdeasSoftware.DropTargetLocation.AboveItem:
                case BrightIdeasSoftware.DropTargetLocation.BelowItem:

                BrightIdeasSoftware.OLVListItem olvListItem = args.DropTargetItem;
                BrightIdeasSoftware.TreeListView tlView = (BrightIdeasSoftware.TreeListView)args.ListView;
                Object parent = tlView.GetParent(olvListItem.RowObject);
                // -1 means no category was found. Example: dropping below a status row whose
                // parent is category 5 gives 5; dropping beside a top-level status with no parent
                // leaves -1, and nothing is saved.
                int newCategoryId = -1;
                if (olvListItem.RowObject is MyftCore.MyftCategory)
                {
                    newCategoryId = ((MyftCore.MyftCategory)olvListItem.RowObject).m_id;
                }
                else if (parent != null)
                {
                    MyftCore.MyftCategory category = parent as MyftCore.MyftCategory;
                    if (category != null) newCategoryId = category.m_id;
                }

                if (newCategoryId != -1)
                {
                    ArrayList dragObjects = args.SourceModels as ArrayList;
                    if (dragObjects != null)
                    {
                        foreach (Object dragObject in dragObjects)
                        {
                            if (dragObject is MyftCore.MyftStatus)
                            {
                                MyftCore.MyftStatus myftStatus = dragObject as MyftCore.MyftStatus;
                                myftStatus.m_categoryid = newCategoryId;
                                // Each change is saved at once, with one database call per status.
                                MyftCore.DBStatus.Modify(myftStatus);
                            }
                        }
                        args.RefreshObjects();
                    }
                }
                
                    // The items leave the flat list only when a category was found.
                    if (newCategoryId != -1 && args.SourceListView != this.ListView) args.SourceListView.RemoveObjects(args.SourceModels);

                    // Runs on every above/below drop, even when no category was found.
                    if (m_form != null) m_form.RefreshCount();
                    break;
            }

        }

    }//class
}
