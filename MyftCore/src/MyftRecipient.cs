/*
 * Plain data holder whose fields start at null, -1 and DateTime.MinValue.
 */
using System;

namespace MyftCore
{
    public class MyftRecipient
    {
        public string m_name = null;
        public int m_id = -1;
        public long m_sinceid = -1;
        public DateTime m_lastCheck = DateTime.MinValue;
    }
    
}
