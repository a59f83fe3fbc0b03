/*
 * Collects result lines in Contenido, then Guardar writes them to Ruta as a text file and Imprimir
 * echoes the same lines to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FaColCli
{
    internal class ArchivoSalida
    {
        public string Ruta { get; private set; }
        public List<string> Contenido { get; private set; } = new List<string>();

        public ArchivoSalida(string ruta)
        {
            Ruta = ruta;
        }

        /// <summary>
        /// Any exception from the write is caught and reported as false instead of being thrown to
        /// the caller.
        /// </summary>
        public bool Guardar()
        {
            try
            {
                File.WriteAllLines(Ruta, this.Contenido);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Imprimir()
        {
            foreach (string linea in this.Contenido)
            {
                Console.WriteLine(linea);
            }
        }
    }
}
