/*
 * A plain data holder with four settable string properties, each null until assigned and never
 * validated here.
 */
using Pf12pDataObjects;
using System.Data.SqlClient;

namespace DataTier
{
    public class Message
    {
        public string User_Name { get; set; }
        public string Host_Name { get; set; }
        public string Application_Name { get; set; }
        public string Message_Text { get; set; }
    }
}
