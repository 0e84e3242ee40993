/*
 * Command-line entry point. It loads the .wxs file named by the second argument, or starts from an
 * empty WiX fragment with an INSTALLDIR DirectoryRef when that file is absent. It then
 * synchronizes the definition with the source directory named by the first argument, saves it over
 * the same path and prints the protocol.
 */
using System;
using System.Xml;

namespace mallow
{
  class Program
  {
    /// <summary>
    /// Exits as diff does: 1 when components changed, 0 when not, 2 for a usage error.
    /// </summary>
    internal static int Main(string[] args)
    {
      if (2 != args.Length)
      {
        Console.Error.WriteLine("Usage: mallow <source directory> <file.wxs>");
        return 2;
      }

      bool newFile = !System.IO.File.Exists(args[1]);
      XmlDocument document = new XmlDocument();
      if (newFile)
        document.LoadXml("<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\"><Fragment><DirectoryRef Id=\"INSTALLDIR\" /></Fragment></Wix>");
      else
        document.Load(args[1]);

      ProtocolBuilder protocol = new ProtocolBuilder();
      // Only the first DirectoryRef in the document is synchronized; it becomes the root, whose
      // path is ".".
      XmlElement root = (XmlElement)document.GetElementsByTagName("DirectoryRef")[0];
      new Directory(root, null, args[0]).Synchronize(protocol);
      document.Save(args[1]);
      // Whether the definition was new is passed on to the protocol, and trailing whitespace is
      // trimmed so that exactly one newline ends the output.
      Console.WriteLine(protocol.GetProtocol(newFile).TrimEnd());
      return protocol.ComponentChangesDetected ? 1 : 0;
    }
  }
}
