/*
 * Keeps the query options for a favorites request and turns them into the request URI in ToUri.
 * Its public fields can be changed between calls, for example to ask for the next page.
 */
namespace MyftCore
{
    public class MyftFavorites
    {
        private static string m_xmlurl = @"http://api.twitter.com/1/favorites.xml";
        private string m_id;
        public long m_sinceid = -1;
        public int m_page = 1;
        private bool m_includeentities = true;
        public int m_count = 20;

        public MyftFavorites(string id)
        {
            m_id = id;
        }


        /// <summary>
        /// Builds the request URI. Each option is joined with "&amp;" only when something precedes
        /// it, e.g. id "bob", page 1, count 20 gives
        /// "?id=bob&amp;page=1&amp;include_entities=True&amp;count=20".
        /// </summary>
        public string ToUri()
        {
            string options = string.Empty;

            // m_id must not be null; an empty id simply leaves out the id option.
            if(m_id.Length > 0)
            {
                options = "id=" + m_id;
            }

            // -1 leaves since_id out; a page of 0 or less likewise leaves page out.
            if(m_sinceid > -1)
            {
                if(options.Length > 0)
                    options += "&";

                options += "since_id=" + m_sinceid.ToString();
            }

            if(m_page > 0)
            {
                if(options.Length > 0)
                    options += "&";

                options += "page=" + m_page.ToString();
            }

            if(options.Length > 0)
                options += "&";
            
            options += "include_entities=" + m_includeentities.ToString();

            if(options.Length > 0)
                options += "&";
            
            options += "count=" + m_count.ToString();

            // include_entities and count are always appended, so options is never empty here and
            // the bare URL branch is not reached.
            if (options.Length > 0)
                return m_xmlurl + "?" + options;
            else
                return m_xmlurl;
        }
    }
}
