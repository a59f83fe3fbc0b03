// Stand-in for the eFacturacionColombia_V2 library's DIAN response types: only the members that
// FaColCli reads, filled by the in-process ClienteServicioDian stand-in.
using System;

namespace eFacturacionColombia_V2.ServiciosWeb.DianServices
{
    public class UploadDocumentResponse
    {
        public DocumentError[] ErrorMessageList { get; set; }
    }

    public class DocumentError
    {
        public string DocumentKey { get; set; }
        public string SenderCode { get; set; }
        public string ProcessedMessage { get; set; }
    }

    public class DianResponse
    {
        public string StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string StatusMessage { get; set; }
        public string[] ErrorMessage { get; set; }
        public byte[] XmlBase64Bytes { get; set; }
    }

    public class NumberRangeResponseList
    {
        public string OperationCode { get; set; }
        public string OperationDescription { get; set; }
        public NumberRangeResponse[] ResponseList { get; set; }
    }

    public class NumberRangeResponse
    {
        public string ResolutionNumber { get; set; }
        public DateTime ResolutionDate { get; set; }
        public string Prefix { get; set; }
        public long FromNumber { get; set; }
        public long ToNumber { get; set; }
        public string TechnicalKey { get; set; }
        public DateTime ValidDateFrom { get; set; }
        public DateTime ValidDateTo { get; set; }
    }
}
