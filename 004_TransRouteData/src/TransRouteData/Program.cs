/*
 * Takes exactly two arguments, a source XML path and a destination path, and passes them to
 * ExportRoute.export; any other count prints a message and exits.
 */
using System;

namespace TransRouteData
{
    class Program
    {
        static void Main(string[] args)
        {
            string fileName = "";
            string dstFile = "";

            if( args.Length != 2 )
            {
                Console.WriteLine("需要传源文件与目标文件");
                return;
            }

            fileName = args[0];
            dstFile = args[1];

            ExportRoute route = new ExportRoute();
            route.export(fileName, dstFile);
        }
    }
}
