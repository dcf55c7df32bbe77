/*
 * Drives the real form against a fresh database. The constructor seeds categories and posts and
 * finds the list and tree by control name. The tests select rows, press buttons or hand drag
 * events straight to a view's drop sink, then check the rows' first-column text, the database and
 * the count label. Tree depth shows in those strings as four spaces per level.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;
using MyftApp;
using MyftCore;
using Xunit;

namespace MyftTests
{
    /// <summary>
    /// The window as Program makes it, over three posts to sort, the categories news (with tech
    /// under it) and fun, and a post filed in fun.
    /// </summary>
    public class AppTests : DatabaseTest, IDisposable
    {
        private MyftCategory m_news;
        private MyftCategory m_tech;
        private MyftCategory m_fun;
        private Main m_form;
        private ObjectListView m_list;
        private TreeListView m_tree;

        public AppTests()
        {
            m_news = NewCategory("news", -1);
            m_tech = NewCategory("tech", m_news.m_id);
            m_fun = NewCategory("fun", -1);
            // Posts 1 to 4 get dates ascending with their ids; only post 4 is filed, in fun, so
            // three are to sort.
            for (int id = 1; id <= 4; id++)
            {
                MyftStatus status = NewStatus(id, "2009-04-0" + id);
                status.m_categoryid = id == 4 ? m_fun.m_id : -1;
                DBStatus.Create(status);
            }
            m_form = new Main();
            // Showing the form creates the control handles that row bounds and PointToScreen in
            // Drop rely on.
            m_form.Show();
            m_list = Find<ObjectListView>("m_listStatus");
            m_tree = Find<TreeListView>("m_treeCategory");
        }

        public void Dispose()
        {
            m_form.Dispose();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls too and takes the first match, so each name must be unique.
            return (T)m_form.Controls.Find(name, true)[0];
        }

        private static string[] Rows(ObjectListView list)
        {
            ArrayList rows = new ArrayList();
            foreach (ListViewItem item in list.Items)
                rows.Add(item.Text);
            return (string[])rows.ToArray(typeof(string));
        }

        private static void Select(ObjectListView list, params int[] rows)
        {
            // Adds to the selection without clearing what is already selected.
            foreach (int row in rows)
                list.Items[row].Selected = true;
        }

        /// <summary>
        /// Drags the selection of source over target and drops it, as the stand-in's drag code
        /// hands it on: below a row's middle, or on the background where row is -1. Returns the
        /// effect shown before the drop.
        /// </summary>
        private static DragDropEffects Drop(ObjectListView source, ObjectListView target, int row)
        {
            // Three pixels above a row's bottom lies below its middle, so the sink sees BelowItem.
            // The background point assumes the rows don't reach the bottom of the view.
            Point point = row < 0 ? new Point(5, target.ClientSize.Height - 5)
                : new Point(target.Items[row].Bounds.X + 5, target.Items[row].Bounds.Bottom - 3);
            Point screen = target.PointToScreen(point);
            DataObject data = new DataObject(typeof(ObjectListView).FullName, source);
            DragEventArgs e = new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.None);
            // Over sets e.Effect, the value returned; Drop works out the target again from the
            // same event.
            target.DropSink.Over(target, e);
            target.DropSink.Drop(target, e);
            return e.Effect;
        }

        [Fact]
        public void DropOnTree_FilesPostsBesideARowAndRefusesTheBackground()
        {
            Assert.Equal(new[] { "news", "    tech", "fun", "    text 4" }, Rows(m_tree));
            Select(m_list, 0, 1);
            Assert.Equal(DragDropEffects.None, Drop(m_list, m_tree, -1));
            Assert.Equal(3, m_list.Items.Count);

            // Tree rows are news 0, tech 1, fun 2 and post 4 at 3. Dropping below tech files posts
            // 1 and 2 there, two levels deep, and leaves post 3 alone in the list.
            Assert.Equal(DragDropEffects.Move, Drop(m_list, m_tree, 1));
            Assert.Equal(new[] { "news", "    tech", "        text 1", "        text 2", "fun", "    text 4" }, Rows(m_tree));
            Assert.Equal(new[] { "2009-04-03" }, Rows(m_list));
            Assert.Equal(2, DBStatus.GetWithCategoryId(m_tech.m_id).Count);
            Assert.Equal("1 to sort, 3 filed", Find<Label>("m_labelCount").Text);

            // Beside a post, a post joins that post's category.
            Select(m_list, 0);
            // After the first drop, row 5 is text 4, the post filed in fun.
            Drop(m_list, m_tree, 5);
            Assert.Equal(2, DBStatus.GetWithCategoryId(m_fun.m_id).Count);
            Assert.Empty(m_list.Items);
        }

        [Fact]
        public void DropOnList_UnfilesPostsAndRefusesCategoriesAndItsOwnPosts()
        {
            // Rows 2 and 3 are fun and its post; a selection holding a category is refused, as is
            // a list dropping onto itself.
            Select(m_tree, 2, 3);
            Assert.Equal(DragDropEffects.None, Drop(m_tree, m_list, -1));
            Select(m_list, 0);
            Assert.Equal(DragDropEffects.None, Drop(m_list, m_list, 1));
            Assert.Equal(4, Assert.Single(DBStatus.GetWithCategoryId(m_fun.m_id)).ID);
            Assert.Equal(3, m_list.Items.Count);

            // Select only adds, and the refused drop left fun selected, so the selection is
            // cleared first.
            m_tree.SelectedItems.Clear();
            Select(m_tree, 3);
            Assert.Equal(DragDropEffects.Move, Drop(m_tree, m_list, -1));
            Assert.Empty(DBStatus.GetWithCategoryId(m_fun.m_id));
            Assert.Equal(new[] { "news", "    tech", "fun" }, Rows(m_tree));
            // The unfiled post rejoins the list in date order, last, and ends up selected.
            Assert.Equal(new[] { "2009-04-01", "2009-04-02", "2009-04-03", "2009-04-04" }, Rows(m_list));
            Assert.True(m_list.Items[3].Selected);
            Assert.Equal("4 to sort, 0 filed", Find<Label>("m_labelCount").Text);
        }

        [Fact]
        public void CategoryButtons_AddRenameAndDelete()
        {
            Find<TextBox>("m_textName").Text = "books";
            Find<TextBox>("m_textDescription").Text = "to read";
            Find<Button>("m_buttonAdd").PerformClick();
            // Selecting fun makes games its child; it lists before fun's post because
            // sub-categories come first.
            Select(m_tree, 2);
            Find<TextBox>("m_textName").Text = "games";
            Find<Button>("m_buttonAdd").PerformClick();
            Assert.Equal(new[] { "news", "    tech", "fun", "    games", "    text 4", "books" }, Rows(m_tree));

            Select(m_tree, 5);
            Find<TextBox>("m_textName").Text = "novels";
            Find<TextBox>("m_textDescription").Text = "long";
            Find<Button>("m_buttonRename").PerformClick();
            Select(m_tree, 0);
            Find<Button>("m_buttonDelete").PerformClick();
            Assert.Equal(new[] { "fun", "    games", "    text 4", "novels" }, Rows(m_tree));
            // fun is the first root and the renamed category the second, so index 1 checks the new
            // description.
            Assert.Equal("long", DBCategory.GetWithParentId(-1)[1].Description);
        }

        [Fact]
        public void Hide_SavesAndTakesTheSelectedPostsOffTheList()
        {
            Select(m_list, 0, 2);
            Find<Button>("m_buttonHide").PerformClick();

            // Rows 0 and 2 were posts 1 and 3, leaving post 2; with post 4 still filed, the label
            // reads 1 to sort, 1 filed.
            Assert.Equal(new[] { "2009-04-02" }, Rows(m_list));
            Assert.Equal(2, Assert.Single(DBStatus.GetAllToSort()).ID);
            Assert.Equal("1 to sort, 1 filed", Find<Label>("m_labelCount").Text);
        }
    }
}
