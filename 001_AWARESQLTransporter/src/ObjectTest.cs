using System;

namespace AWARE_SQL_Transporter
{
    class ObjectTest
    {
        /// <summary>
        /// Public mutable field; each new instance starts with the string "1".
        /// </summary>
        public String s = "1";
        public ObjectTest()
        {
        }
    }
}
