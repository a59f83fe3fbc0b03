/*
 * Fixture for the FaColCli tests. Each instance makes its own temp folder, a new self-signed RSA
 * certificate saved there as a PKCS#12 file protected by Clave, and unsigned UBL documents on
 * request. Program's private handlers are reached by reflection. Ejecutar reads back the file
 * named by the handler's last argument. Firmado chains Documento and the firmar handler, so
 * service tests start from a signed invoice.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace FaColCli.Tests
{
    /// <summary>
    /// Calls Program's handlers as Main hands them on (behind the licence check), with a
    /// self-signed certificate and documents of the test's own in a fresh temp folder.
    /// </summary>
    internal class Comun
    {
        public const string Clave = "clave-de-prueba";
        /// <summary>
        /// The true argument makes a missing FaColCli assembly or Program type throw the first time
        /// Comun is used, instead of leaving Programa null and failing later.
        /// </summary>
        public static readonly Type Programa = Type.GetType("FaColCli.Program, FaColCli", true);

        /// <summary>
        /// Each instance gets a new, uniquely named folder, so the files of tests running side by
        /// side never share paths.
        /// </summary>
        public string Carpeta { get; } = Directory.CreateTempSubdirectory("facolcli-").FullName;
        public string Certificado { get; }

        /// <summary>
        /// The certificate is valid from a day before now to a year after, so it is current
        /// whenever the tests run. The handlers must be given Clave to open the exported file.
        /// </summary>
        public Comun()
        {
            using RSA rsa = RSA.Create(2048);
            CertificateRequest solicitud = new CertificateRequest("CN=Emisor de prueba", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 certificado = solicitud.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            Certificado = Ruta("certificado.p12");
            File.WriteAllBytes(Certificado, certificado.Export(X509ContentType.Pkcs12, Clave));
        }

        public string Ruta(string nombre) => Path.Combine(Carpeta, nombre);

        /// <summary>Calls one of Program's private static methods (Main or a handler) with args.</summary>
        public static void Invocar(string metodo, params string[] args)
        {
            try
            {
                // The single-element object array passes args as the one string[] parameter;
                // passing args itself would spread the strings as separate arguments.
                Programa.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so that Assert.Throws sees the handler's own
                // exception type, for example ArgumentException.
                throw ex.InnerException;
            }
        }

        /// <summary>Runs a handler and returns the lines of its output file.</summary>
        public string[] Ejecutar(string manejador, params string[] args)
        {
            Invocar(manejador, args);
            // The output file must be the last argument of every handler call, for example
            // Ruta("salida-firma.txt") in Firmado.
            return File.ReadAllLines(args[args.Length - 1]);
        }

        public string Documento(string uuid, string raiz = "Invoice")
        {
            string ruta = Ruta(uuid + "-original.xml");
            File.WriteAllText(ruta,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<" + raiz + " xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:" + raiz + "-2\"" +
                " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\"" +
                " xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\"" +
                " xmlns:ext=\"urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2\">\n" +
                "  <ext:UBLExtensions>\n    <ext:UBLExtension><ext:ExtensionContent/></ext:UBLExtension>\n" +
                "    <ext:UBLExtension><ext:ExtensionContent/></ext:UBLExtension>\n  </ext:UBLExtensions>\n" +
                "  <cbc:UUID>" + uuid + "</cbc:UUID>\n" +
                "  <cac:AccountingSupplierParty><cac:Party><cac:PartyTaxScheme><cbc:CompanyID>900000001</cbc:CompanyID>" +
                "</cac:PartyTaxScheme></cac:Party></cac:AccountingSupplierParty>\n" +
                "</" + raiz + ">\n");
            return ruta;
        }

        /// <summary>Signs a new invoice through the firmar handler and returns the signed file.</summary>
        public string Firmado(string uuid)
        {
            string firmado = Ruta(uuid + "-firmado.xml");
            // Asserting EXITO here stops a test at the signing step, rather than letting it fail
            // later on a missing signed file.
            Assert.Equal("EXITO", Ejecutar("firmar", "firmar", Certificado, Clave, "factura", Documento(uuid), firmado, Ruta("salida-firma.txt"))[0]);
            return firmado;
        }
    }
}
