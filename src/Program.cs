/*
 * Command-line entry point: args[0] picks an operation, and args[2] is parsed as a catalog string
 * and rewritten before dispatch. Main splits that string into a two-character Web code, a NIT
 * whose length is set by its third character, and the trailing data. It keeps the trailing data
 * only when the Web/NIT pair is in a fixed list, and otherwise stores "NoCatalogada". Each handler
 * then reads its fields from args by position, calls ProcesosHelper and records a status line
 * (EXITO, ERROR or PENDIENTE) plus details through ArchivoSalida, which writes them to a file and
 * to the console.
 */
using System;
using System.IO;
using System.Linq;

namespace FaColCli
{
    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than three arguments throws before any parsing; each handler checks its own
            // larger count later.
            if (args == null || args.Count() < 3) throw new ArgumentException("No se han recibido los parámetros necesarios.");

            // args[0] is used only for dispatch and is not checked until the switch, after args[2]
            // has already been parsed.
            string operacion = args[0];

            string identificacionCatalogo = args[2];
            // Substring throws ArgumentOutOfRangeException when the string is shorter than the
            // positions it reads, here or in the branches below. Main catches nothing, so the
            // process ends without writing any output file.
            string Web = identificacionCatalogo.Substring(0, 2);
            string Nit = "";
            string OtrosDatos = "";


            //identifica los 5 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            if (identificacionCatalogo.Substring(2,1) == "5")

            {
                // The character at index 2 selects the NIT length ('5' to '8' give that many
                // characters, '0' gives 10, anything else gives 9). The NIT starts at index 3 and
                // OtrosDatos starts right after it, both trimmed. Example: "01" + "9" +
                // "123456789" + "ABC" takes the last branch, giving Nit "123456789" and OtrosDatos
                // "ABC".
                Nit = identificacionCatalogo.Substring(3, 5).Trim();
                OtrosDatos = identificacionCatalogo.Substring(8, identificacionCatalogo.Length - 8).Trim();
            }

            //identifica los 6 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            else if (identificacionCatalogo.Substring(2, 1) == "6")

            {
                Nit = identificacionCatalogo.Substring(3, 6).Trim();
                OtrosDatos = identificacionCatalogo.Substring(9, identificacionCatalogo.Length - 9).Trim();
            }

            //identifica los 7 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            else if (identificacionCatalogo.Substring(2, 1) == "7")

            {
                Nit = identificacionCatalogo.Substring(3, 7).Trim();
                OtrosDatos = identificacionCatalogo.Substring(10, identificacionCatalogo.Length - 10).Trim();
            }

            //identifica los 8 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            else if (identificacionCatalogo.Substring(2, 1) == "8")

            {
                Nit = identificacionCatalogo.Substring(3, 8).Trim();
                OtrosDatos = identificacionCatalogo.Substring(11, identificacionCatalogo.Length - 11).Trim();
            }

            //identifica los 10 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            else if (identificacionCatalogo.Substring(2, 1) == "0")

            {
                // With ten NIT characters, OtrosDatos starts at index 13.
                Nit = identificacionCatalogo.Substring(3, 10).Trim();
                OtrosDatos = identificacionCatalogo.Substring(13, identificacionCatalogo.Length - 13).Trim();
            }

            // identifica los 9 caracteres despues de "01" que si identifican el nit y se imprimen en el substring
            else
            {
                // Any character at index 2 not matched above, including '9' and non-digits,
                // selects nine NIT characters.
                Nit = identificacionCatalogo.Substring(3, 9).Trim();
                OtrosDatos = identificacionCatalogo.Substring(12, identificacionCatalogo.Length - 12).Trim();
            }


            if (identificacionCatalogo == null) throw new ArgumentException("No se han recibido los parámetros necesarios.[2]");

            // Only these exact Web/NIT pairs keep OtrosDatos. Both parts must match, so a listed
            // NIT under a different Web code gets "NoCatalogada". Web "03" appears with two NITs,
            // and NIT "860020246" appears under both "03" and "31".
            if (Web == ("01") & Nit==("900326502")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("02") & Nit == ("900566164")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("03") & Nit == ("901300336")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("03") & Nit == ("860020246")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("11") & Nit == ("900097646")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("12") & Nit == ("800156213")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("13") & Nit == ("800204388")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("14") & Nit == ("860518131")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("15") & Nit == ("830031163")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("16") & Nit == ("830069897")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("21") & Nit == ("830111694")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("22") & Nit == ("830004184")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("26") & Nit == ("860002291")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("31") & Nit == ("860020246")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("32") & Nit == ("860056102")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("33") & Nit == ("900709438")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("34") & Nit == ("79108189")) identificacionCatalogo = OtrosDatos;

            else if (Web == ("35") & Nit == ("30279933")) identificacionCatalogo = OtrosDatos;

            else identificacionCatalogo = "NoCatalogada";

            // The rewritten value replaces args[2], which every handler below reads as
            // claveCertificado. The password passed on is therefore either OtrosDatos or the
            // literal "NoCatalogada".
            args[2] = identificacionCatalogo;

            // An unknown operation throws MissingMethodException, which also ends the run without
            // an output file.
            switch (operacion)
            {
                case "firmar":
                    firmar(args);
                    break;
                case "emitir_habilitacion":
                    emitirHabilitacion(args);
                    break;
                case "emitir_produccion":
                    emitirProduccion(args);
                    break;
                case "consultar_habilitacion":
                    consultarHabilitacion(args);
                    break;
                case "consultar_produccion":
                    consultarProduccion(args);
                    break;
                case "consultar_rangos":
                    consultarRangos(args);
                    break;
                default:
                    throw new MissingMethodException("El método '" + operacion + "' no está implementado.");
            }
        }

        /// <summary>
        /// Expects, in order, the certificate path, password, document type, source XML,
        /// destination for the signed XML and output file path in args[1] to args[6]. Any exception
        /// from signing or writing becomes ERROR plus its message.
        /// </summary>
        private static void firmar(string[] args)
        {
            // The count check throws instead of recording ERROR, so too few arguments leave no
            // output file.
            if (args.Count() < 7) throw new ArgumentException("Firmar: La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string tipoDocumento = args[3];
            string rutaXmlOriginal = args[4];
            string rutaXmlFirmado = args[5];
            string rutaArchivoSalida = args[6];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);

            try
            {
                var bytes = ProcesosHelper.Firmar(rutaCertificado, claveCertificado, tipoDocumento, rutaXmlOriginal);
                // The signed file is written before EXITO is added, so EXITO means both signing
                // and saving succeeded.
                File.WriteAllBytes(rutaXmlFirmado, bytes);
                archivoSalida.Contenido.Add("EXITO");
            }
            catch (Exception ex)
            {
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            // The result of Guardar is ignored; Imprimir prints the same lines even when the file
            // write failed.
            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }

        /// <summary>
        /// The argument order differs from the production emission: args[3] is the test-set id and
        /// args[4] the signed XML.
        /// </summary>
        private static void emitirHabilitacion(string[] args)
        {
            if (args.Count() < 6) throw new ArgumentException("Emisión (habilitación): La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string identificadorSet = args[3];
            string rutaXmlFirmado = args[4];
            string rutaArchivoSalida = args[5];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);


            try
            {
                var respuesta = ProcesosHelper.EmitirHabilitacion(rutaCertificado, claveCertificado, rutaXmlFirmado, identificadorSet);

                // Success depends only on a null or empty ErrorMessageList. Each error is
                // formatted as "[key] code - message", and the entries are concatenated with no
                // separator into one ERROR detail line.
                if (respuesta.ErrorMessageList != null && respuesta.ErrorMessageList.Count() > 0)
                {
                    string cadenaErrores = "";
                    foreach (var error in respuesta.ErrorMessageList)
                        cadenaErrores += string.Format("[{0}] {1} - {2}", error.DocumentKey, error.SenderCode, error.ProcessedMessage);

                    archivoSalida.Contenido.Add("ERROR");
                    archivoSalida.Contenido.Add(cadenaErrores);
                }
                else
                {
                    archivoSalida.Contenido.Add("EXITO");
                }
            }
            catch (Exception ex)
            {
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }

        /// <summary>
        /// Needs six arguments; args[4] is the path that receives the XML returned by the service
        /// on success.
        /// </summary>
        private static void emitirProduccion(string[] args)
        {
            if (args.Count() < 6) throw new ArgumentException("Emisión (producción): La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string rutaXmlFirmado = args[3];
            string rutaXmlRespuesta = args[4];
            string rutaArchivoSalida = args[5];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);


            try
            {
                var respuesta = ProcesosHelper.EmitirProduccion(rutaCertificado, claveCertificado, rutaXmlFirmado);

                // Only PROCESADO_CORRECTAMENTE counts as success. Any other status, including
                // PROCESANDO_VALIDACIONES, takes the ERROR branch here, unlike in the consult
                // handlers.
                if (respuesta.StatusCode == eFacturacionColombia_V2.ServiciosWeb.RespuestaDian.PROCESADO_CORRECTAMENTE)
                {
                    
                        // A failure saving the returned XML, including a null XmlBase64Bytes, is
                        // swallowed and EXITO is still recorded.
                        try
                        {
                            File.WriteAllBytes(rutaXmlRespuesta, respuesta.XmlBase64Bytes);
                        }
                        catch
                        {
                            // No se obtuvo el XML auditado
                        }

                        archivoSalida.Contenido.Add("EXITO");
                }
                else
                {
                    // Example: status code "C" with description "D" gives "(C): D". StatusMessage
                    // is then appended after " - " when present, and each ErrorMessage entry
                    // follows on its own CRLF-separated line.
                    string mensajeError = string.Format("({0}): {1}", respuesta.StatusCode, respuesta.StatusDescription);
                    
                    if (respuesta.StatusMessage != null) 
                        mensajeError += " - " + respuesta.StatusMessage;

                    if (respuesta.ErrorMessage != null)
                    {
                        foreach (string error in respuesta.ErrorMessage)
                            mensajeError += "\r\n" + error;
                    }

                    archivoSalida.Contenido.Add("ERROR");
                    // Because the detail can contain CRLFs, WriteAllLines may spread it over
                    // several physical lines after the ERROR line.
                    archivoSalida.Contenido.Add(mensajeError);
                }
            }
            catch (Exception ex)
            {
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }

        /// <summary>
        /// Argument layout: args[3] is the uuid, args[4] the path for the returned XML and args[5]
        /// the output file.
        /// </summary>
        private static void consultarHabilitacion(string[] args)
        {
            if (args.Count() < 6) throw new ArgumentException("Consulta (habilitación): La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string uuid = args[3];
            string rutaXmlRespuesta = args[4];
            string rutaArchivoSalida = args[5];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);


            try
            {
                var respuesta = ProcesosHelper.ConsultarHabilitacion(rutaCertificado, claveCertificado, uuid);

                // There are three outcomes. EXITO is recorded first, then the returned XML is
                // saved and a failure to save is ignored. PENDIENTE is recorded while validation
                // is still running. Any other status gives ERROR with the composed status message.
                if (respuesta.StatusCode == eFacturacionColombia_V2.ServiciosWeb.RespuestaDian.PROCESADO_CORRECTAMENTE)
                {
                    archivoSalida.Contenido.Add("EXITO");

                    try
                    {
                        File.WriteAllBytes(rutaXmlRespuesta, respuesta.XmlBase64Bytes);
                    }
                    catch
                    {
                        // No se obtuvo el XML auditado
                    }
                }
                else if (respuesta.StatusCode == eFacturacionColombia_V2.ServiciosWeb.RespuestaDian.PROCESANDO_VALIDACIONES)
                {
                    // PENDIENTE has no detail line, so the output holds a single line.
                    archivoSalida.Contenido.Add("PENDIENTE");
                }
                else
                {
                    string mensajeError = string.Format("({0}): {1}", respuesta.StatusCode, respuesta.StatusDescription);

                    if (respuesta.StatusMessage != null)
                        mensajeError += " - " + respuesta.StatusMessage;

                    if (respuesta.ErrorMessage != null)
                    {
                        foreach (string error in respuesta.ErrorMessage)
                            mensajeError += "\r\n" + error;
                    }

                    archivoSalida.Contenido.Add("ERROR");
                    archivoSalida.Contenido.Add(mensajeError);
                }
            }
            catch (Exception ex)
            {
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }

        /// <summary>
        /// Mirrors consultarHabilitacion line for line, except that ProcesosHelper queries
        /// Produccion.
        /// </summary>
        private static void consultarProduccion(string[] args)
        {
            if (args.Count() < 6) throw new ArgumentException("Consulta (producción): La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string uuid = args[3];
            string rutaXmlRespuesta = args[4];
            string rutaArchivoSalida = args[5];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);


            try
            {
                var respuesta = ProcesosHelper.ConsultarProduccion(rutaCertificado, claveCertificado, uuid);

                if (respuesta.StatusCode == eFacturacionColombia_V2.ServiciosWeb.RespuestaDian.PROCESADO_CORRECTAMENTE)
                {
                    archivoSalida.Contenido.Add("EXITO");

                    try
                    {
                        File.WriteAllBytes(rutaXmlRespuesta, respuesta.XmlBase64Bytes);
                    }
                    catch
                    {
                        // No se obtuvo el XML auditado
                    }
                }
                else if (respuesta.StatusCode == eFacturacionColombia_V2.ServiciosWeb.RespuestaDian.PROCESANDO_VALIDACIONES)
                {
                    archivoSalida.Contenido.Add("PENDIENTE");
                }
                else
                {
                    string mensajeError = string.Format("({0}): {1}", respuesta.StatusCode, respuesta.StatusDescription);

                    if (respuesta.StatusMessage != null)
                        mensajeError += " - " + respuesta.StatusMessage;

                    if (respuesta.ErrorMessage != null)
                    {
                        foreach (string error in respuesta.ErrorMessage)
                            mensajeError += "\r\n" + error;
                    }

                    archivoSalida.Contenido.Add("ERROR");
                    archivoSalida.Contenido.Add(mensajeError);
                }
            }
            catch (Exception ex)
            {
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }

        /// <summary>
        /// args[3] is the NIT to query and args[4] the software identifier; no XML file is written
        /// by this operation.
        /// </summary>
        private static void consultarRangos(string[] args)
        {
            if (args.Count() < 6) throw new ArgumentException("Consulta de rangos: La cantidad de parámetros es incorrecta.");

            string rutaCertificado = args[1];
            string claveCertificado = args[2];
            string nit = args[3];
            string identificadorSoftware = args[4];
            string rutaArchivoSalida = args[5];
            ArchivoSalida archivoSalida = new ArchivoSalida(rutaArchivoSalida);


            try
            {
                var respuesta = ProcesosHelper.ObtenerRangos(rutaCertificado, claveCertificado, nit, identificadorSoftware);

                // A null or empty ResponseList is treated as ERROR and reported as
                // "(OperationCode): OperationDescription".
                if (respuesta.ResponseList == null || respuesta.ResponseList.Length == 0)
                {
                    string mensajeError = string.Format("({0}): {1}", respuesta.OperationCode, respuesta.OperationDescription);

                    archivoSalida.Contenido.Add("ERROR");
                    archivoSalida.Contenido.Add(mensajeError);
                }
                else
                {
                    archivoSalida.Contenido.Add("EXITO");


                    // After EXITO, each range becomes one line of eight fields in fixed order,
                    // joined by " - ": resolution number, resolution date, prefix, first number,
                    // last number, technical key, valid from and valid to.
                    foreach (eFacturacionColombia_V2.ServiciosWeb.DianServices.NumberRangeResponse rango in respuesta.ResponseList)
                    {
                        string lineaRango = string.Format(
                            "{0} - {1} - {2} - {3} - {4} - {5} - {6} - {7}",
                            rango.ResolutionNumber,
                            rango.ResolutionDate,
                            rango.Prefix,
                            rango.FromNumber,
                            rango.ToNumber,
                            rango.TechnicalKey,
                            rango.ValidDateFrom,
                            rango.ValidDateTo);

                        archivoSalida.Contenido.Add(lineaRango);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the call or the formatting is recorded as ERROR plus its
                // message, and the output file is still written.
                archivoSalida.Contenido.Add("ERROR");
                archivoSalida.Contenido.Add(ex.Message);
            }

            archivoSalida.Guardar();
            archivoSalida.Imprimir();
        }
    }
}
