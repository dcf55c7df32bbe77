/*
 * Handles drops of status objects from another list onto a flat list and takes them out of any
 * category. OnModelCanDrop rejects drags that start in this same list or carry any non-status
 * model. RearrangeModels then sets each status's category id to -1, saves it, adds the models to
 * this list, selects the first one and asks the form to refresh its count.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyftApp
{
    public class TreeToListDnd : BrightIdeasSoftware.RearrangingDropSink
    {
        /// <summary>
        /// Set only by the form constructor; the other constructor leaves it null, and then the
        /// count refresh is skipped.
        /// </summary>
        private Main m_form;
        public TreeToListDnd(Main form)
        {
            m_form = form;
        }
        public TreeToListDnd(bool acceptDropsFromOtherLists)
            : base(acceptDropsFromOtherLists)
        {
        }

        protected override void OnModelCanDrop(BrightIdeasSoftware.ModelDropEventArgs args)
        {
            // Be sure to call the base method so that the drop target is adjusted
            // according to the rules of this sink
            base.OnModelCanDrop(args);
            if (args.Handled) return;

            // Don't allow items to be dropped back onto the list they came from
            if (args.SourceListView == this.ListView)
            {
                args.Effect = DragDropEffects.None;
                args.DropTargetLocation = BrightIdeasSoftware.DropTargetLocation.None;
            }

            ArrayList dragObjects = args.SourceModels as ArrayList;
            if (dragObjects != null)
            {
                foreach (Object dragObject in dragObjects)
                {
                    // The first non-status model rejects the drop, and the break stops further
                    // checks.
                    if (!(dragObject is MyftCore.MyftStatus))
                    {
                        args.Effect = DragDropEffects.None;
                        args.DropTargetLocation = BrightIdeasSoftware.DropTargetLocation.None;
                        break;
                    }
                }
            }
           
        }
        public override void RearrangeModels(BrightIdeasSoftware.ModelDropEventArgs args)
        {
            ArrayList dragObjects = args.SourceModels as ArrayList;
            if (dragObjects != null)
            {
                // The direct cast relies on OnModelCanDrop having rejected every non-status model.
                foreach (MyftCore.MyftStatus ms in dragObjects)
                {
                    // -1 is the same no-category value that ListToTreeDnd uses as its sentinel.
                    ms.m_categoryid = -1;
                    MyftCore.DBStatus.Modify(ms);
                }
                args.RefreshObjects();

                // Added after the database update, so this list shows statuses that already carry
                // category -1.
                this.ListView.AddObjects(args.SourceModels);
                if (dragObjects.Count > 0) this.ListView.SelectObject(dragObjects[0],true);

                // Skipped when the source models are not an ArrayList, as is the whole block.
                if (m_form != null) m_form.RefreshCount();
            }
        }


    }//class
}
