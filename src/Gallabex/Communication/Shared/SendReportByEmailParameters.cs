/*
 * Gathers the inputs for e-mailing a scan report: the scan's identity, the recipient address, the
 * subject and message text, and the report itself as raw bytes with a file name. Every property is
 * a plain accessor and the class requires none of them, so any unset string stays null.
 */
namespace Gallabex.Communication.Shared
{
    using Gallabex.BaseDataTypes;

    internal sealed class SendReportByEmailParameters
    {
        public ScanIdentity ScanIdentity
        {
            get
            {
                return this.scanIdentity;
            }

            set
            {
                this.scanIdentity = value;
            }
        }

        public string ToAddress
        {
            get
            {
                return this.toAddress;
            }

            set
            {
                this.toAddress = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.subject;
            }

            set
            {
                this.subject = value;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }

        /// <summary>
        /// The array is stored and returned by reference, so later writes to the caller's array
        /// change the report body held here.
        /// </summary>
        public byte[] ReportBody
        {
            get
            {
                return this.reportBody;
            }

            set
            {
                this.reportBody = value;
            }
        }

        public string ReportFileName
        {
            get
            {
                return this.reportFileName;
            }

            set
            {
                this.reportFileName = value;
            }
        }

        private ScanIdentity scanIdentity;
        private string toAddress;
        private string subject;
        private string message;
        private byte[] reportBody;
        private string reportFileName;
    }
}
