/*
 * Two plain data carriers: ClientErrorInfo gathers a login, org unit, error kind, message, details
 * and recent trace and crash-log lines, and CustomSurveyData ties a survey kind and its answers to
 * a scan identity.
 */
using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

namespace Gallabex.Communication.Shared
{
    public sealed class ClientErrorInfo
    {
        private string m_UserLogin;
        private OrgUnitCode m_OrgUnit;
        private ClientErrorKind m_ErrorKind;
        private string m_ErrorMessage;
        private string m_ErrorDetails;
        private string[] m_LastTraceMessages;
        private string[] m_LastCrashLogItems;

        public string UserLogin { get => m_UserLogin; set => m_UserLogin = value; }
        public OrgUnitCode OrgUnit { get => m_OrgUnit; set => m_OrgUnit = value; }
        public ClientErrorKind ClientErrorKind { get => m_ErrorKind; set => m_ErrorKind = value; }
        public string ErrorMessage { get => m_ErrorMessage; set => m_ErrorMessage = value; }
        public string ErrorDetails { get => m_ErrorDetails; set => m_ErrorDetails = value; }
        public string[] LastTraceMessages { get => m_LastTraceMessages; set => m_LastTraceMessages = value; }
        public string[] LastCrashLogItems { get => m_LastCrashLogItems; set => m_LastCrashLogItems = value; }

        /// <summary>
        /// Shows only the error kind and message, through a format string resolved from the string
        /// table.
        /// </summary>
        public override string ToString() => string.Format(StringTable.Resolve(1922800143), ClientErrorKind, ErrorMessage);
    }

    public sealed class CustomSurveyData
    {
        private ScanIdentity m_ScanIdentity;
        private CustomSurveyKind m_CustomSurveyKind;
        /// <summary>
        /// Starts empty so answers can be added at once, but the setter accepts any list, null
        /// included.
        /// </summary>
        private List<KeyValuePair<string, string>> m_Answers = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Defaults to construction time and keeps sub-second precision, unlike a record's
        /// whole-second capture time.
        /// </summary>
        private DateTimeOffset m_AnsweredAt = DateTimeOffset.Now;

        public CustomSurveyData() { }

        public ScanIdentity ScanIdentity { get => m_ScanIdentity; set => m_ScanIdentity = value; }

        public CustomSurveyKind CustomSurveyKind { get => m_CustomSurveyKind; set => m_CustomSurveyKind = value; }

        /// <summary>
        /// Answers are pairs in a list, so order is kept and one key may appear more than once.
        /// </summary>
        public List<KeyValuePair<string, string>> Answers { get => m_Answers; set => m_Answers = value; }
        public DateTimeOffset AnsweredAt { get => m_AnsweredAt; set => m_AnsweredAt = value; }
    }
}
