using System;
using System.IO;
using Xunit;

namespace FaColCli.Tests
{
    public class ServiciosDianTests
    {
        private readonly Comun comun = new Comun();
        private readonly string uuid = Guid.NewGuid().ToString();

        [Fact]
        public void EmitirHabilitacion()
        {
            string sinFirma = comun.Documento("sin-firma-" + uuid);

            Assert.Equal(new[] { "EXITO" }, comun.Ejecutar("emitirHabilitacion", "emitir_habilitacion", comun.Certificado, Comun.Clave, "set-1", comun.Firmado(uuid), comun.Ruta("salida1.txt")));
            Assert.Equal(new[] { "ERROR", "[sin-firma-" + uuid + "] 900000001 - El documento no está firmado." },
                comun.Ejecutar("emitirHabilitacion", "emitir_habilitacion", comun.Certificado, Comun.Clave, "set-1", sinFirma, comun.Ruta("salida2.txt")));
        }

        [Fact]
        public void EmitirProduccion()
        {
            string firmado = comun.Firmado(uuid);
            string respuesta = comun.Ruta("respuesta.xml");
            string alterado = comun.Ruta("alterado.xml");
            // Changing the CompanyID inside the signed content breaks the whole-document digest.
            // The file still parses and carries a signature, so rejection comes from
            // CheckSignature, giving status 99.
            File.WriteAllText(alterado, File.ReadAllText(firmado).Replace("900000001", "900000002"));

            Assert.Equal(new[] { "EXITO" }, comun.Ejecutar("emitirProduccion", "emitir_produccion", comun.Certificado, Comun.Clave, firmado, respuesta, comun.Ruta("salida1.txt")));
            Assert.Equal(File.ReadAllBytes(firmado), File.ReadAllBytes(respuesta));
            Assert.Equal(new[] { "ERROR", "(99): Documento rechazado", "La firma del documento no es válida." },
                comun.Ejecutar("emitirProduccion", "emitir_produccion", comun.Certificado, Comun.Clave, alterado, comun.Ruta("r2.xml"), comun.Ruta("salida2.txt")));
        }

        [Fact]
        public void ConsultarHabilitacion()
        {
            string firmado = comun.Firmado(uuid);
            string respuesta = comun.Ruta("respuesta.xml");
            // Sending first stores the document as UUID.xml in the Habilitacion folder, which is
            // what the query then reads.
            comun.Ejecutar("emitirHabilitacion", "emitir_habilitacion", comun.Certificado, Comun.Clave, "set-1", firmado, comun.Ruta("salida1.txt"));

            Assert.Equal(new[] { "EXITO" }, comun.Ejecutar("consultarHabilitacion", "consultar_habilitacion", comun.Certificado, Comun.Clave, uuid, respuesta, comun.Ruta("salida2.txt")));
            Assert.Equal(File.ReadAllBytes(firmado), File.ReadAllBytes(respuesta));
            string[] desconocido = comun.Ejecutar("consultarHabilitacion", "consultar_habilitacion", comun.Certificado, Comun.Clave, "no-" + uuid, comun.Ruta("r2.xml"), comun.Ruta("salida3.txt"));
            Assert.Equal("ERROR", desconocido[0]);
            // Only the start is checked, since the line may go on to name the UUID or environment.
            Assert.StartsWith("(66): Documento no encontrado", desconocido[1]);
        }

        [Fact]
        public void ConsultarProduccionNoVeLoEnviadoAHabilitacion()
        {
            string soloHabilitacion = Guid.NewGuid().ToString();
            comun.Ejecutar("emitirProduccion", "emitir_produccion", comun.Certificado, Comun.Clave, comun.Firmado(uuid), comun.Ruta("r1.xml"), comun.Ruta("salida1.txt"));
            // One document is sent only to producción and the other only to habilitación. Each
            // environment has its own folder, so querying the second in producción finds nothing.
            comun.Ejecutar("emitirHabilitacion", "emitir_habilitacion", comun.Certificado, Comun.Clave, "set-1", comun.Firmado(soloHabilitacion), comun.Ruta("salida2.txt"));

            Assert.Equal(new[] { "EXITO" }, comun.Ejecutar("consultarProduccion", "consultar_produccion", comun.Certificado, Comun.Clave, uuid, comun.Ruta("r2.xml"), comun.Ruta("salida3.txt")));
            Assert.Equal("ERROR", comun.Ejecutar("consultarProduccion", "consultar_produccion", comun.Certificado, Comun.Clave, soloHabilitacion, comun.Ruta("r3.xml"), comun.Ruta("salida4.txt"))[0]);
        }

        [Fact]
        public void ConsultarRangos()
        {
            // Depends on RangosNumeracion.txt next to the test assembly. It must hold exactly two
            // ten-field lines for this NIT and software id; lines with any other field count are
            // skipped.
            string[] rangos = comun.Ejecutar("consultarRangos", "consultar_rangos", comun.Certificado, Comun.Clave, "900000001", "8f4c2a6e-1b3d-4e5f-9a7b-0c1d2e3f4a5b", comun.Ruta("salida1.txt"));

            Assert.Equal(3, rangos.Length);
            Assert.Equal("EXITO", rangos[0]);
            // Each range line is expected to have eight fields joined by " - ", one for each
            // NumberRangeResponse property.
            Assert.All(rangos[1..], linea => Assert.Equal(8, linea.Split(" - ").Length));
            Assert.StartsWith("18760000001 - ", rangos[1]);
            // No line for NIT 800000002 gives operation code 01, written as "(01): " followed by
            // the description.
            Assert.Equal(new[] { "ERROR", "(01): No hay rangos de numeración para el NIT y el software indicados" },
                comun.Ejecutar("consultarRangos", "consultar_rangos", comun.Certificado, Comun.Clave, "800000002", "8f4c2a6e-1b3d-4e5f-9a7b-0c1d2e3f4a5b", comun.Ruta("salida2.txt")));
        }
    }
}
