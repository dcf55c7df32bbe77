/*
 * Holds one category row for DBCategory: m_id is its SQLite rowid, -1 until stored or after a
 * delete, and ParentId is another category's rowid, -1 by default.
 */
namespace MyftCore
{
    public class MyftCategory
    {
        private string m_name = string.Empty;
        private string m_description = string.Empty;
        private int m_parentId = -1;
        public int m_id = -1;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        public int ParentId
        {
            get { return m_parentId; }
            set { m_parentId = value; }
        }
        

        public MyftCategory() { }
    }
}
