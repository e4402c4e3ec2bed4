/*
 * Holds case-handling options and their defaults. Validation requires CaseStartDate to parse as a
 * date, so the empty default fails until it is configured. It also requires the buffer to be
 * between 0 and 1000 and ValidDays to be positive.
 */
namespace AlvoLor.Application.Configurations
{
    public class CaseHandlingSettings
    {
        public int CaseAnalyseBufferInMeters { get; set; } = 5;

        public string ReplyCommentEmergency { get; set; } = "";

        public string ReplyCommentProject { get; set; } = "";

        public string ReplyCommentCableIndication { get; set; } = "";

        public string ReplyCommentDefault { get; set; } = "";

        public string CaseStartDate { get; set; } = "";

        public int ValidDays { get; set; } = 100;


        public string ReplyActionCableIndication { get; set; } = "no interest";

        public string ReplyActionEmergency { get; set; } = "no interest";

        public string ReplyActionProject { get; set; } = "no interest";
    }
}
