/*
 * Reconciles a WiX directory tree in XML with a folder on disk. Each Directory holds one directory
 * element, its parent and its source path. Synchronize removes File, Component and Directory
 * elements whose names no longer exist on disk and adds elements for new names. It reports each
 * step to the ProtocolBuilder and recurses depth first into subdirectories. All new files of a
 * directory go into its first remaining component, and names are matched by case-sensitive ordinal
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace mallow
{
  class Directory
  {
    private Directory mParent;
    private string mSourcePath;

    /// <summary>
    /// The root's node is the DirectoryRef and its parent null.
    /// </summary>
    internal Directory(XmlElement node, Directory parent, string sourcePath)
    {
      Node = node;
      mParent = parent;
      mSourcePath = sourcePath;
    }

    internal XmlElement Node { get; }

    /// <summary>
    /// Joins the Name attributes from the root down, with the root as "." and the platform
    /// separator between parts; root, then sub, then deep gives ./sub/deep.
    /// </summary>
    internal string GetFullRelativeDirectoryName()
    {
      if (null == mParent)
        return ".";
      return Path.Combine(mParent.GetFullRelativeDirectoryName(), Node.GetAttribute("Name"));
    }

    /// <summary>
    /// Where the directory is gone from disk, everything below the node is removed.
    /// </summary>
    internal void Synchronize(ProtocolBuilder protocol)
    {
      DirectoryInfo disk = new DirectoryInfo(mSourcePath);
      // A directory that is gone from disk yields no entries, so every file and subdirectory under
      // its node is taken as removed.
      FileSystemInfo[] entries = disk.Exists ? disk.GetFileSystemInfos() : new FileSystemInfo[0];
      // Names found in the XML are taken out of these sets as they are matched, so whatever is
      // left afterwards must be added.
      SortedSet<string> newFiles = new SortedSet<string>(entries.OfType<FileInfo>().Select(f => f.Name), StringComparer.Ordinal);
      SortedSet<string> newDirectories = new SortedSet<string>(entries.OfType<DirectoryInfo>().Select(d => d.Name), StringComparer.Ordinal);
      List<Component> components = new List<Component>();
      HashSet<Component> changed = new HashSet<Component>();

      foreach (XmlElement componentNode in Children(Node, "Component"))
      {
        Component component = new Component(componentNode, this);
        foreach (XmlElement fileNode in Children(componentNode, "File"))
        {
          if (!newFiles.Remove(fileNode.GetAttribute("Name")))
          {
            // Children returns a copied list, so removing the node while looping over that list is
            // allowed.
            componentNode.RemoveChild(fileNode);
            protocol.FileRemoved(new File(fileNode, component));
            changed.Add(component);
          }
        }
        // A component left without File elements is dropped, and so is one that had none to begin
        // with.
        if (0 == Children(componentNode, "File").Count)
        {
          Node.RemoveChild(componentNode);
          protocol.ComponentRemoved(component);
        }
        else
          components.Add(component);
      }

      // This runs before new files are added, so a component created below is reported only as
      // added.
      for (int i = 0; i < components.Count; ++i)
      {
        // New files go to the first component, which so changes too.
        if (changed.Contains(components[i]) || (0 == i && 0 != newFiles.Count))
          protocol.ComponentChanged(components[i]);
        else
          protocol.ComponentUnchanged(components[i]);
      }

      foreach (string name in newFiles)
      {
        // A new component, with a braced upper-case GUID, is created only when none remain; later
        // new files join it.
        if (0 == components.Count)
        {
          components.Add(new Component(AddNode(Node, "Component", "Guid", Guid.NewGuid().ToString("B").ToUpperInvariant()), this));
          protocol.ComponentAdded(components[0]);
        }
        XmlElement fileNode = AddNode(components[0].Node, "File", "Name", name);
        fileNode.SetAttribute("Source", Path.Combine(mSourcePath, name));
        protocol.FileAdded(new File(fileNode, components[0]));
      }

      foreach (XmlElement directoryNode in Children(Node, "Directory"))
      {
        string name = directoryNode.GetAttribute("Name");
        Directory directory = new Directory(directoryNode, this, Path.Combine(mSourcePath, name));
        // Recursion comes before the existence check, so a vanished directory first reports the
        // removal of all its contents and then its own.
        directory.Synchronize(protocol);
        if (!newDirectories.Remove(name))
        {
          Node.RemoveChild(directoryNode);
          protocol.DirectoryRemoved(directory);
        }
      }

      // The remaining names are directories on disk with no element yet; each one is reported as
      // added before its contents.
      foreach (string name in newDirectories)
      {
        Directory directory = new Directory(AddNode(Node, "Directory", "Name", name), this, Path.Combine(mSourcePath, name));
        protocol.DirectoryAdded(directory);
        directory.Synchronize(protocol);
      }
    }

    private static List<XmlElement> Children(XmlNode parent, string name)
    {
      // Matches local names only, so elements are found with or without the WiX namespace; the
      // result is a copy.
      return parent.ChildNodes.OfType<XmlElement>().Where(e => name == e.LocalName).ToList();
    }

    private static XmlElement AddNode(XmlElement parent, string name, string attribute, string value)
    {
      // Using the parent's namespace keeps the new element in the WiX namespace instead of writing
      // xmlns="".
      XmlElement returnValue = parent.OwnerDocument.CreateElement(name, parent.NamespaceURI);
      // The Id is the element name, an underscore and 32 lower-case hex digits, such as File_
      // followed by a new GUID.
      returnValue.SetAttribute("Id", name + "_" + Guid.NewGuid().ToString("N"));
      returnValue.SetAttribute(attribute, value);
      parent.AppendChild(returnValue);
      return returnValue;
    }
  }
}
