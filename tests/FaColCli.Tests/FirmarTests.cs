/*
 * Tests the firmar handler and Main. The handler's arguments are operation, certificate, password,
 * document type, input file, signed file and result file. The tests check that each supported type
 * yields a verifiable signature in the expected place, that an unknown type writes an error and no
 * signed file, and how Main treats bad callers, unknown operations and too few arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace FaColCli.Tests
{
    public class FirmarTests
    {
        private readonly Comun comun = new Comun();

        /// <summary>
        /// Each type name passed to the handler must match the root element Documento builds, since
        /// the signer rejects a document whose root differs.
        /// </summary>
        [Theory]
        [InlineData("factura", "Invoice")]
        [InlineData("nota_credito", "CreditNote")]
        [InlineData("nota_debito", "DebitNote")]
        public void FirmaCadaTipoDeDocumento(string tipo, string raiz)
        {
            string firmado = comun.Ruta("firmado.xml");

            string[] salida = comun.Ejecutar("firmar", "firmar", comun.Certificado, Comun.Clave, tipo, comun.Documento(Guid.NewGuid().ToString(), raiz), firmado, comun.Ruta("salida.txt"));

            Assert.Equal(new[] { "EXITO" }, salida);
            XmlDocument documento = new XmlDocument { PreserveWhitespace = true };
            documento.Load(firmado);
            XmlElement firma = (XmlElement)documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            // Index 1 is the second, and last, ExtensionContent of Documento's document, which is
            // where the signature is expected to be placed.
            Assert.Same(documento.GetElementsByTagName("ExtensionContent", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2")[1], firma.ParentNode);
            SignedXml verificador = new SignedXml(documento);
            verificador.LoadXml(firma);
            // Verification uses the key carried in the signature's KeyInfo, and covers both
            // references.
            Assert.True(verificador.CheckSignature());
            // The two references are the whole document, with the enveloped-signature transform,
            // and the XAdES SignedProperties.
            Assert.Equal(2, verificador.SignedInfo.References.Count);
            // Signing time has no fraction of a second and a fixed -05:00 offset.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d-05:00$", documento.GetElementsByTagName("SigningTime", "http://uri.etsi.org/01903/v1.3.2#")[0].InnerText);
        }

        [Fact]
        public void TipoNoSoportadoDaErrorSinArchivoFirmado()
        {
            string firmado = comun.Ruta("firmado.xml");

            // "recibo" is not one of the three accepted types, so the result file should hold two
            // lines and nothing should be signed.
            string[] salida = comun.Ejecutar("firmar", "firmar", comun.Certificado, Comun.Clave, "recibo", comun.Documento("u1"), firmado, comun.Ruta("salida.txt"));

            Assert.Equal(new[] { "ERROR", "Tipo de documento no soportado." }, salida);
            Assert.False(File.Exists(firmado));
        }

        [Fact]
        public void MainRechazaUnLlamadorNoCatalogado()
        {
            string firmado = comun.Ruta("firmado.xml");
            string salida = comun.Ruta("salida.txt");

            // Main gets the password with 999123456789 in front of it. The test expects it to
            // refuse this caller, writing ERROR first and no signed file.
            Comun.Invocar("Main", "firmar", comun.Certificado, "999123456789" + Comun.Clave, "factura", comun.Documento("u2"), firmado, salida);

            Assert.Equal("ERROR", File.ReadLines(salida).First());
            Assert.False(File.Exists(firmado));
        }

        [Fact]
        public void MainRechazaOperacionDesconocidaYFaltaDeParametros()
        {
            // An unknown operation is expected to throw MissingMethodException, and only two
            // arguments to throw ArgumentException; Invocar hands on both unwrapped.
            Assert.Throws<MissingMethodException>(() => Comun.Invocar("Main", "anular", comun.Certificado, "999123456789" + Comun.Clave));
            Assert.Throws<ArgumentException>(() => Comun.Invocar("Main", "firmar", comun.Certificado));
        }
    }
}
