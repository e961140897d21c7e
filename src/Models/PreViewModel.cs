/*
 * Plain holder for a preview result: a status code, a URL, a message and an IsPreView flag. It
 * raises no change notifications, so values are read as they stand.
 */
namespace valrarex.Models
{
    public class PreViewModel
    {
        private string status_code;

        public string Status_code
        {
            get
            {
                return status_code;
            }

            set
            {
                status_code = value;
            }
        }

        private string url;

        public string Url
        {
            get
            {
                return url;
            }

            set
            {
                url = value;
            }
        }

        /// <summary>
        /// False until set, so an unfilled result reads as not previewable.
        /// </summary>
        private bool isPreView = false;

        public bool IsPreView
        {
            get
            {
                return isPreView;
            }

            set
            {
                isPreView = value;
            }
        }

        private string message;
        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public PreViewModel()
        {
        }
    }
}
