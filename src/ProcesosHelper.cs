/*
 * Wraps the eFacturacionColombia_V2 library so Program can make one call per operation. Firmar
 * signs an XML file read from disk. Each of the other methods builds a fresh ClienteServicioDian,
 * sets its environment and certificate, forces TLS 1.2, makes one service call and returns the
 * library's response untouched for Program to interpret. The class holds no fields, so nothing
 * carries over between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FaColCli
{
    internal static class ProcesosHelper
    {
        /// <summary>
        /// Returns the signed bytes. When tipoDocumento is not one of the three accepted strings it
        /// throws ArgumentException before reading any file, so the switch below always assigns
        /// resultado.
        /// </summary>
        public static Byte[] Firmar(string rutaCertificado, string claveCertificado, string tipoDocumento, string rutaXml)
        {
            if (tipoDocumento != "factura" && tipoDocumento != "nota_credito" && tipoDocumento != "nota_debito")
            {
                throw new ArgumentException("Tipo de documento no soportado.");
            }

            eFacturacionColombia_V2.Firma.FirmaElectronica firma = new eFacturacionColombia_V2.Firma.FirmaElectronica();

            // The signer role is Factura for all three document types; only the signing method
            // chosen below changes.
            firma.RolFirmante = eFacturacionColombia_V2.Firma.RolFirmante.Factura;
            firma.RutaCertificado = rutaCertificado;
            firma.ClaveCertificado = claveCertificado;

            // The whole XML file is loaded into memory; a missing or unreadable path throws here
            // and propagates to the caller.
            Byte[] fileBytes = File.ReadAllBytes(rutaXml);
            // The signing date comes from the library's DateTimeHelper, not the local clock, and
            // is passed to whichever signing method is chosen.
            DateTime fecha = eFacturacionColombia_V2.Util.DateTimeHelper.GetColombianDate();

            Byte[] resultado = null;

            switch (tipoDocumento)
            {
                case "factura":
                    resultado = firma.FirmarFactura(fileBytes, fecha);
                    break;
                case "nota_credito":
                    resultado = firma.FirmarNotaCredito(fileBytes, fecha);
                    break;
                case "nota_debito":
                    resultado = firma.FirmarNotaDebito(fileBytes, fecha);
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Sends one signed file to the Habilitacion environment as a test set identified by
        /// idSetPruebas. The library call takes a list, so the single file is wrapped in a
        /// one-element list.
        /// </summary>
        public static eFacturacionColombia_V2.ServiciosWeb.DianServices.UploadDocumentResponse EmitirHabilitacion(string rutaCertificado, string claveCertificado, string rutaXmlFirmado, string idSetPruebas)
        {
            eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian servicio = new eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian();
            servicio.Ambiente = eFacturacionColombia_V2.ServiciosWeb.AmbienteServicio.Habilitacion;
            servicio.RutaCertificado = rutaCertificado;
            servicio.ClaveCertificado = claveCertificado;

            byte[] fileBytes = File.ReadAllBytes(rutaXmlFirmado);
            List<byte[]> lstFiles = new List<byte[]>();
            lstFiles.Add(fileBytes);

            // Assigning SecurityProtocol replaces the process-wide set of enabled protocols with
            // TLS 1.2 alone. Each service method repeats this just before its call.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return servicio.EnviarSetPruebas(lstFiles, idSetPruebas);
        }

        /// <summary>
        /// Same setup as EmitirHabilitacion but against Produccion: it sends the bytes directly,
        /// with no test-set id, and returns a DianResponse.
        /// </summary>
        public static eFacturacionColombia_V2.ServiciosWeb.DianServices.DianResponse EmitirProduccion(string rutaCertificado, string claveCertificado, string rutaXmlFirmado)
        {
            eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian servicio = new eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian();
            servicio.Ambiente = eFacturacionColombia_V2.ServiciosWeb.AmbienteServicio.Produccion;
            servicio.RutaCertificado = rutaCertificado;
            servicio.ClaveCertificado = claveCertificado;

            byte[] fileBytes = File.ReadAllBytes(rutaXmlFirmado);

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return servicio.EnviarDocumento(fileBytes);
        }

        /// <summary>
        /// Queries a document by uuid in Habilitacion; ConsultarProduccion differs only in the
        /// environment it sets.
        /// </summary>
        public static eFacturacionColombia_V2.ServiciosWeb.DianServices.DianResponse ConsultarHabilitacion(string rutaCertificado, string claveCertificado, string uuid)
        {
            eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian servicio = new eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian();
            servicio.Ambiente = eFacturacionColombia_V2.ServiciosWeb.AmbienteServicio.Habilitacion;
            servicio.RutaCertificado = rutaCertificado;
            servicio.ClaveCertificado = claveCertificado;

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return servicio.ConsultarDocumento(uuid);
        }

        public static eFacturacionColombia_V2.ServiciosWeb.DianServices.DianResponse ConsultarProduccion(string rutaCertificado, string claveCertificado, string uuid)
        {
            eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian servicio = new eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian();
            servicio.Ambiente = eFacturacionColombia_V2.ServiciosWeb.AmbienteServicio.Produccion;
            servicio.RutaCertificado = rutaCertificado;
            servicio.ClaveCertificado = claveCertificado;

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return servicio.ConsultarDocumento(uuid);
        }

        /// <summary>
        /// Number ranges are always requested from Produccion for the given nit and software
        /// identifier.
        /// </summary>
        public static eFacturacionColombia_V2.ServiciosWeb.DianServices.NumberRangeResponseList ObtenerRangos(string rutaCertificado, string claveCertificado, string nit, string identificadorSoftware)
        {
            eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian servicio = new eFacturacionColombia_V2.ServiciosWeb.ClienteServicioDian();
            servicio.Ambiente = eFacturacionColombia_V2.ServiciosWeb.AmbienteServicio.Produccion;
            servicio.RutaCertificado = rutaCertificado;
            servicio.ClaveCertificado = claveCertificado;

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            return servicio.ObtenerRangosNumeracion(nit, identificadorSoftware);
        }
    }
}
