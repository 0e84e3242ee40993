/*
 * Wraps a File XML element with its Component and builds its path from the directory's relative
 * path and the Name attribute, such as ./sub/deep/c.
 */
using System.IO;
using System.Xml;

namespace mallow
{
  class File
  {
    internal File(XmlElement node, Component component)
    {
      Node = node;
      Component = component;
    }

    internal XmlElement Node { get; }

    internal Component Component { get; }

    internal string GetFullRelativePath()
    {
      return Path.Combine(Component.Directory.GetFullRelativeDirectoryName(), Node.GetAttribute("Name"));
    }
  }
}
