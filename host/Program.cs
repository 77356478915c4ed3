using System;
using System.IO;
using System.Text;

/// <summary>
/// El programa de arranque: carga la escena y ejecuta las órdenes de un archivo (argumento) o de la entrada estándar.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var entrada = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        bool eco = args.Length > 0 || Console.IsInputRedirected;
        var comandos = new Comandos(new Escena(), Console.Out);
        for (string linea; (linea = entrada.ReadLine()) != null;)
        {
            if (eco && linea.Trim() != "") Console.WriteLine("> " + linea.Trim());
            comandos.Ejecutar(linea);
        }
    }
}
