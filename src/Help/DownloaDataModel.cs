/*
 * Plain data holder for the download-URL reply, holding a success flag, status code, message, data
 * string and time, which JavaScriptSerializer fills by property name.
 */
namespace RecoverySetup.Help
{
    public class DownloaDataModel
    {
        private bool succ;

        public bool Succ
        {
            get { return succ; }
            set { succ = value; }
        }
        private int statusCode;

        public int StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        private string msg;

        public string Msg
        {
            get { return msg; }
            set { msg = value; }
        }
        /// <summary>
        /// The payload arrives as a single string, so any structure inside it must be parsed by the
        /// caller.
        /// </summary>
        private string data;

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        private long time;

        public long Time
        {
            get { return time; }
            set { time = value; }
        }
    }
}
