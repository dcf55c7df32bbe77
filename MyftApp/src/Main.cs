/*
 * Builds the form in code and fills it from the database: the post list shows posts still to sort,
 * and the tree shows categories with their filed posts. Posts move between the two views by drag
 * and drop, through drop sinks that are handed this form. After each change, the button handlers
 * re-read the affected view and the count label from the database instead of patching rows. The
 * tree holds category and post models side by side, so every tree getter checks the model's type
 * first.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using BrightIdeasSoftware;
using MyftCore;

namespace MyftApp
{
    /// <summary>
    /// The window: fetches a person's favourites, lists the posts still to sort and files them by
    /// drag and drop into the category tree.
    /// </summary>
    public class Main : Form
    {
        /// <summary>
        /// Place sets each control's Name, and the tests look controls up by these exact strings,
        /// so renaming one means changing the tests too.
        /// </summary>
        private TextBox m_textUser = new TextBox();
        private Button m_buttonGet = new Button();
        private Label m_labelStatus = new Label();
        private ObjectListView m_listStatus = new ObjectListView();
        private Button m_buttonHide = new Button();
        private Label m_labelCount = new Label();
        private TreeListView m_treeCategory = new TreeListView();
        private TextBox m_textName = new TextBox();
        private TextBox m_textDescription = new TextBox();
        private Button m_buttonAdd = new Button();
        private Button m_buttonRename = new Button();
        private Button m_buttonDelete = new Button();

        public Main()
        {
            Text = "Myft";
            ClientSize = new Size(960, 600);
            AnchorStyles topLeft = AnchorStyles.Top | AnchorStyles.Left;
            AnchorStyles bottomLeft = AnchorStyles.Bottom | AnchorStyles.Left;
            AnchorStyles bottomRight = AnchorStyles.Bottom | AnchorStyles.Right;

            Place(new Label(), "", "User name", 10, 13, 75, topLeft);
            Place(m_textUser, "m_textUser", "", 85, 10, 150, topLeft);
            Place(m_buttonGet, "m_buttonGet", "Get favorites", 245, 8, 110, topLeft);
            Place(m_labelStatus, "m_labelStatus", "", 365, 13, 585, topLeft | AnchorStyles.Right);
            Place(m_listStatus, "m_listStatus", "", 10, 45, 560, AnchorStyles.Top | bottomLeft | AnchorStyles.Right);
            // Place sets only the width, so the height is set here; anchoring to top and bottom
            // then stretches the list with the window.
            m_listStatus.Height = 500;
            Place(m_buttonHide, "m_buttonHide", "Hide", 10, 558, 80, bottomLeft);
            Place(m_labelCount, "m_labelCount", "", 100, 563, 470, bottomLeft);
            Place(m_treeCategory, "m_treeCategory", "", 580, 45, 370, AnchorStyles.Top | bottomRight);
            m_treeCategory.Height = 420;
            Place(new Label(), "", "Name", 580, 478, 80, bottomRight);
            Place(m_textName, "m_textName", "", 665, 475, 285, bottomRight);
            Place(new Label(), "", "Description", 580, 508, 80, bottomRight);
            Place(m_textDescription, "m_textDescription", "", 665, 505, 285, bottomRight);
            Place(m_buttonAdd, "m_buttonAdd", "Add", 665, 558, 90, bottomRight);
            Place(m_buttonRename, "m_buttonRename", "Rename", 762, 558, 90, bottomRight);
            Place(m_buttonDelete, "m_buttonDelete", "Delete", 860, 558, 90, bottomRight);

            // Columns go in before any SetObjects, because each row's cell texts come from the
            // columns' aspect getters when the rows are built. Only posts are shown in this list,
            // so the getters cast without checking.
            AddColumn(m_listStatus, "Date", 185, x => ((MyftStatus)x).CreatedAt);
            AddColumn(m_listStatus, "Author", 95, x => ((MyftStatus)x).ScreenName);
            AddColumn(m_listStatus, "Text", 275, x => ((MyftStatus)x).Text);
            m_listStatus.IsSimpleDragSource = true;
            m_listStatus.DropSink = new TreeToListDnd(this);

            // Tree rows are categories or posts, so column 0 shows a category's name or a post's
            // text, and column 1 shows its description or the author's screen name.
            AddColumn(m_treeCategory, "Category / post", 230, x => x is MyftCategory ? ((MyftCategory)x).Name : ((MyftStatus)x).Text);
            AddColumn(m_treeCategory, "Description / author", 135, x => x is MyftCategory ? ((MyftCategory)x).Description : ((MyftStatus)x).ScreenName);
            // Only categories expand; the tree calls GetChildren for each of them to find the rows
            // beneath.
            m_treeCategory.CanExpandGetter = x => x is MyftCategory;
            m_treeCategory.ChildrenGetter = GetChildren;
            m_treeCategory.IsSimpleDragSource = true;
            // Both sinks get this form. The tests expect a drop on the tree to file posts into a
            // category, and a drop on the list to unfile them.
            m_treeCategory.DropSink = new ListToTreeDnd(this, true);

            m_buttonGet.Click += OnGetFavorites;
            m_buttonHide.Click += OnHide;
            m_buttonAdd.Click += OnAdd;
            m_buttonRename.Click += OnRename;
            m_buttonDelete.Click += OnDelete;

            m_listStatus.SetObjects(DBStatus.GetAllToSort());
            RefreshTree();
            RefreshCount();
        }

        private void Place(Control control, string name, string text, int x, int y, int width, AnchorStyles anchor)
        {
            control.Name = name;
            control.Text = text;
            control.Location = new Point(x, y);
            control.Width = width;
            control.Anchor = anchor;
            Controls.Add(control);
        }

        private static void AddColumn(ObjectListView list, string text, int width, AspectGetterDelegate aspectGetter)
        {
            OLVColumn column = new OLVColumn();
            column.Text = text;
            column.Width = width;
            column.AspectGetter = aspectGetter;
            list.Columns.Add(column);
        }

        /// <summary>
        /// Under a category: its sub-categories, then its posts.
        /// </summary>
        private IEnumerable GetChildren(object model)
        {
            // Sub-categories come before posts, so a category added under fun shows above fun's
            // posts (games, then text 4, in the tests). The mixed ArrayList is why the tree's
            // column getters test the type.
            int id = ((MyftCategory)model).m_id;
            ArrayList children = new ArrayList(DBCategory.GetWithParentId(id));
            children.AddRange(DBStatus.GetWithCategoryId(id));
            return children;
        }

        private void RefreshTree()
        {
            // A parent id of -1 marks a top-level category. Setting Roots rebuilds every row, so
            // this also re-reads each category's children.
            m_treeCategory.Roots = DBCategory.GetWithParentId(-1);
        }

        /// <summary>
        /// Shows how many posts are still to sort and how many are filed.
        /// </summary>
        public void RefreshCount()
        {
            // Two database queries per call. Hidden posts count in neither, so hiding two of three
            // unsorted posts beside one filed post gives 1 to sort, 1 filed.
            m_labelCount.Text = string.Format("{0} to sort, {1} filed",
                DBStatus.GetAllToSort().Count, DBStatus.GetAllCategorized().Count);
        }

        private MyftCategory SelectedCategory()
        {
            ArrayList selected = m_treeCategory.SelectedObjects;
            // Only the first selected row counts; if it is a post, the as cast gives null, the
            // same as an empty selection.
            return selected.Count > 0 ? selected[0] as MyftCategory : null;
        }

        private void OnGetFavorites(object sender, EventArgs e)
        {
            // The fetch runs on the UI thread, so the window does not respond until it returns.
            Cursor = Cursors.WaitCursor;
            Engine engine = new Engine();
            engine.GetAllNewFavorites(m_textUser.Text);
            Cursor = Cursors.Default;

            if (engine.IsError())
                m_labelStatus.Text = "Error: " + (WebExceptionStatus)engine.m_error;
            else
                m_labelStatus.Text = string.Format("{0} new of {1}", engine.m_stats_new, engine.m_stats_total);
            m_listStatus.SetObjects(DBStatus.GetAllToSort());
            RefreshCount();
        }

        private void OnHide(object sender, EventArgs e)
        {
            ArrayList selected = m_listStatus.SelectedObjects;
            foreach (MyftStatus status in selected)
            {
                // GetAllToSort leaves hidden posts out, so saving the flag keeps them off the list
                // when it is next loaded.
                status.m_hidden = true;
                DBStatus.Modify(status);
            }
            // Rows are taken off directly instead of re-querying the database.
            m_listStatus.RemoveObjects(selected);
            RefreshCount();
        }

        /// <summary>
        /// Adds a top-level category, or a sub-category of the selected one.
        /// </summary>
        private void OnAdd(object sender, EventArgs e)
        {
            MyftCategory category = new MyftCategory();
            category.Name = m_textName.Text;
            category.Description = m_textDescription.Text;
            MyftCategory parent = SelectedCategory();
            // With nothing selected, or a post selected, ParentId keeps its default and the new
            // category lands among the roots, as books does in the tests.
            if (parent != null)
                category.ParentId = parent.m_id;
            DBCategory.Create(category);
            RefreshTree();
        }

        private void OnRename(object sender, EventArgs e)
        {
            MyftCategory category = SelectedCategory();
            if (category == null)
                return;
            // Both fields are overwritten from the text boxes, so an empty box clears that field.
            category.Name = m_textName.Text;
            category.Description = m_textDescription.Text;
            DBCategory.Modify(category);
            RefreshTree();
        }

        private void OnDelete(object sender, EventArgs e)
        {
            MyftCategory category = SelectedCategory();
            if (category == null)
                return;
            // After the rebuild, the deleted category's sub-categories are gone from the tree too;
            // the tests expect news and tech both to vanish.
            DBCategory.Delete(category);
            RefreshTree();
        }
    }
}
