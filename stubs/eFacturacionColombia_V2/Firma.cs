// Stand-in for the signing part of the eFacturacionColombia_V2 library: only the members that
// FaColCli calls. It signs for real with System.Security.Cryptography.Xml (XAdES-style signature).
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace eFacturacionColombia_V2.Firma
{
    public enum RolFirmante
    {
        Factura
    }

    public class FirmaElectronica
    {
        private const string NS_XADES = "http://uri.etsi.org/01903/v1.3.2#";
        private const string NS_EXT = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";

        public RolFirmante RolFirmante { get; set; }
        public string RutaCertificado { get; set; }
        public string ClaveCertificado { get; set; }

        public byte[] FirmarFactura(byte[] xml, DateTime fecha)
        {
            return Firmar(xml, fecha, "Invoice");
        }

        public byte[] FirmarNotaCredito(byte[] xml, DateTime fecha)
        {
            return Firmar(xml, fecha, "CreditNote");
        }

        public byte[] FirmarNotaDebito(byte[] xml, DateTime fecha)
        {
            return Firmar(xml, fecha, "DebitNote");
        }

        private byte[] Firmar(byte[] xml, DateTime fecha, string elementoRaiz)
        {
            using X509Certificate2 certificado = X509CertificateLoader.LoadPkcs12FromFile(RutaCertificado, ClaveCertificado);

            XmlDocument documento = new XmlDocument();
            documento.PreserveWhitespace = true;
            documento.Load(new MemoryStream(xml));

            if (documento.DocumentElement.LocalName != elementoRaiz)
                throw new ArgumentException("El documento no es de tipo " + elementoRaiz + ".");

            string idFirma = "xmldsig-" + Guid.NewGuid();

            // XAdES signed properties: signing time and the signer's claimed role.
            XmlDocument propiedades = new XmlDocument();
            XmlElement calificadoras = propiedades.CreateElement("xades", "QualifyingProperties", NS_XADES);
            calificadoras.SetAttribute("Target", "#" + idFirma);
            XmlElement firmadas = Agregar(calificadoras, "SignedProperties");
            firmadas.SetAttribute("Id", idFirma + "-signedprops");
            XmlElement propiedadesFirma = Agregar(firmadas, "SignedSignatureProperties");
            Agregar(propiedadesFirma, "SigningTime").InnerText = fecha.ToString("yyyy-MM-dd'T'HH:mm:ss") + "-05:00";
            // RolFirmante.Factura, the only role, is the supplier's.
            Agregar(Agregar(Agregar(propiedadesFirma, "SignerRole"), "ClaimedRoles"), "ClaimedRole").InnerText = "supplier";
            propiedades.AppendChild(calificadoras);

            FirmaXades firma = new FirmaXades(documento, firmadas);
            firma.Signature.Id = idFirma;
            firma.SigningKey = certificado.GetRSAPrivateKey();
            firma.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            firma.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            Reference documentoCompleto = new Reference("");
            documentoCompleto.DigestMethod = SignedXml.XmlDsigSHA256Url;
            documentoCompleto.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(documentoCompleto);

            Reference referenciaPropiedades = new Reference("#" + idFirma + "-signedprops");
            referenciaPropiedades.Type = "http://uri.etsi.org/01903#SignedProperties";
            referenciaPropiedades.DigestMethod = SignedXml.XmlDsigSHA256Url;
            referenciaPropiedades.AddTransform(new XmlDsigExcC14NTransform());
            firma.AddReference(referenciaPropiedades);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            firma.KeyInfo = keyInfo;

            DataObject objeto = new DataObject();
            objeto.Data = propiedades.ChildNodes;
            firma.AddObject(objeto);

            firma.ComputeSignature();

            XmlNodeList contenidos = documento.GetElementsByTagName("ExtensionContent", NS_EXT);
            XmlNode destino = contenidos.Count > 0 ? contenidos[contenidos.Count - 1] : documento.DocumentElement;
            destino.AppendChild(documento.ImportNode(firma.GetXml(), true));

            MemoryStream salida = new MemoryStream();
            documento.Save(salida);
            return salida.ToArray();
        }

        private static XmlElement Agregar(XmlElement padre, string nombre)
        {
            XmlElement hijo = padre.OwnerDocument.CreateElement("xades", nombre, NS_XADES);
            padre.AppendChild(hijo);
            return hijo;
        }

        /// <summary>
        /// SignedXml finds "#id" references only in the document, and the signed properties are not
        /// in it until the signature is inserted, so they are handed over here.
        /// </summary>
        private class FirmaXades : SignedXml
        {
            private readonly XmlElement propiedadesFirmadas;

            public FirmaXades(XmlDocument documento, XmlElement propiedadesFirmadas) : base(documento)
            {
                this.propiedadesFirmadas = propiedadesFirmadas;
            }

            public override XmlElement GetIdElement(XmlDocument documento, string id)
            {
                return propiedadesFirmadas.GetAttribute("Id") == id ? propiedadesFirmadas : base.GetIdElement(documento, id);
            }
        }
    }
}
