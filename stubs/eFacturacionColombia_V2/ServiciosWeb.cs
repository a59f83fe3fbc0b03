// Stand-in for the eFacturacionColombia_V2 library's DIAN web-service client and for the DIAN
// services themselves, which cannot be reached here. It works in-process: each environment keeps
// the documents it accepted in a folder under the temp folder (dian/Habilitacion, dian/Produccion),
// and numbering ranges are read from RangosNumeracion.txt beside this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using eFacturacionColombia_V2.ServiciosWeb.DianServices;

namespace eFacturacionColombia_V2.ServiciosWeb
{
    public enum AmbienteServicio
    {
        Habilitacion,
        Produccion
    }

    public static class RespuestaDian
    {
        public const string PROCESADO_CORRECTAMENTE = "00";
        public const string PROCESANDO_VALIDACIONES = "98";
    }

    public class ClienteServicioDian
    {
        private const string NS_CBC = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private const string NS_CAC = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

        public AmbienteServicio Ambiente { get; set; }
        public string RutaCertificado { get; set; }
        public string ClaveCertificado { get; set; }

        public UploadDocumentResponse EnviarSetPruebas(List<byte[]> archivos, string testSetId)
        {
            string almacen = AbrirAlmacen();
            List<DocumentError> errores = new List<DocumentError>();

            foreach (byte[] archivo in archivos)
            {
                XmlDocument documento;
                string motivo = Recibir(almacen, archivo, out documento);

                if (motivo != null)
                {
                    XmlElement raiz = documento?.DocumentElement;
                    errores.Add(new DocumentError
                    {
                        DocumentKey = raiz?["UUID", NS_CBC]?.InnerText ?? "",
                        SenderCode = raiz?["AccountingSupplierParty", NS_CAC]?["Party", NS_CAC]?["PartyTaxScheme", NS_CAC]?["CompanyID", NS_CBC]?.InnerText ?? "",
                        ProcessedMessage = motivo
                    });
                }
            }

            return new UploadDocumentResponse { ErrorMessageList = errores.ToArray() };
        }

        public DianResponse EnviarDocumento(byte[] archivo)
        {
            XmlDocument documento;
            string motivo = Recibir(AbrirAlmacen(), archivo, out documento);

            if (motivo != null)
                return new DianResponse { StatusCode = "99", StatusDescription = "Documento rechazado", ErrorMessage = new[] { motivo } };

            return new DianResponse { StatusCode = RespuestaDian.PROCESADO_CORRECTAMENTE, StatusDescription = "Procesado correctamente", XmlBase64Bytes = archivo };
        }

        public DianResponse ConsultarDocumento(string uuid)
        {
            string ruta = Path.Combine(AbrirAlmacen(), uuid + ".xml");

            if (!File.Exists(ruta))
                return new DianResponse { StatusCode = "66", StatusDescription = "Documento no encontrado", StatusMessage = "No hay un documento con UUID " + uuid + " en " + Ambiente };

            return new DianResponse { StatusCode = RespuestaDian.PROCESADO_CORRECTAMENTE, StatusDescription = "Procesado correctamente", XmlBase64Bytes = File.ReadAllBytes(ruta) };
        }

        /// <summary>
        /// Each line of RangosNumeracion.txt is one range: NIT|software id|ResolutionNumber|
        /// ResolutionDate|Prefix|FromNumber|ToNumber|TechnicalKey|ValidDateFrom|ValidDateTo, with
        /// dates as yyyy-MM-dd.
        /// </summary>
        public NumberRangeResponseList ObtenerRangosNumeracion(string nit, string softwareId)
        {
            AbrirCertificado();
            Func<string, DateTime> fecha = texto => DateTime.ParseExact(texto, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            NumberRangeResponse[] rangos = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "RangosNumeracion.txt"))
                .Select(linea => linea.Split('|'))
                .Where(campos => campos.Length == 10 && campos[0] == nit && campos[1] == softwareId)
                .Select(campos => new NumberRangeResponse
                {
                    ResolutionNumber = campos[2],
                    ResolutionDate = fecha(campos[3]),
                    Prefix = campos[4],
                    FromNumber = long.Parse(campos[5], CultureInfo.InvariantCulture),
                    ToNumber = long.Parse(campos[6], CultureInfo.InvariantCulture),
                    TechnicalKey = campos[7],
                    ValidDateFrom = fecha(campos[8]),
                    ValidDateTo = fecha(campos[9])
                })
                .ToArray();

            if (rangos.Length == 0)
                return new NumberRangeResponseList { OperationCode = "01", OperationDescription = "No hay rangos de numeración para el NIT y el software indicados", ResponseList = rangos };

            return new NumberRangeResponseList { OperationCode = "00", OperationDescription = "Consulta exitosa", ResponseList = rangos };
        }

        /// <summary>
        /// Opens the certificate with its password, as every call to the service does first (a
        /// wrong password throws).
        /// </summary>
        private void AbrirCertificado()
        {
            X509CertificateLoader.LoadPkcs12FromFile(RutaCertificado, ClaveCertificado).Dispose();
        }

        /// <summary>
        /// Opens the certificate, then returns this environment's store folder.
        /// </summary>
        private string AbrirAlmacen()
        {
            AbrirCertificado();

            string almacen = Path.Combine(Path.GetTempPath(), "dian", Ambiente.ToString());
            Directory.CreateDirectory(almacen);
            return almacen;
        }

        /// <summary>
        /// Validates a received document and saves it as UUID.xml when it is accepted. Returns why
        /// it was rejected, or null.
        /// </summary>
        private static string Recibir(string almacen, byte[] archivo, out XmlDocument documento)
        {
            documento = new XmlDocument();
            documento.PreserveWhitespace = true;

            try
            {
                documento.Load(new MemoryStream(archivo));
            }
            catch (XmlException ex)
            {
                documento = null;
                return "El documento no es un XML válido: " + ex.Message;
            }

            string uuid = documento.DocumentElement["UUID", NS_CBC]?.InnerText;
            if (string.IsNullOrWhiteSpace(uuid))
                return "El documento no tiene cbc:UUID.";

            XmlNodeList firmas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (firmas.Count == 0)
                return "El documento no está firmado.";

            SignedXml firma = new SignedXml(documento);
            firma.LoadXml((XmlElement)firmas[0]);
            if (!firma.CheckSignature())
                return "La firma del documento no es válida.";

            File.WriteAllBytes(Path.Combine(almacen, uuid + ".xml"), archivo);
            return null;
        }
    }
}
