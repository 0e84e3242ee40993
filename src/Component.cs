/*
 * Ties a Component XML element to the Directory that contains it, so a report can resolve its
 * path.
 */
using System.Xml;

namespace mallow
{
  class Component
  {
    internal Component(XmlElement node, Directory directory)
    {
      Node = node;
      Directory = directory;
    }

    internal XmlElement Node { get; }

    internal Directory Directory { get; }
  }
}
