/*
 * Runs Program.Main end to end against a fresh temporary tree and the .wxs file beside it,
 * checking exit codes, the printed protocol and the saved XML. Make writes files into the tree and
 * creates their parent folders. Run captures standard output, checks the exit status and strips
 * the random Id suffixes so that expected lines can use bare Ids.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace mallowTests
{
  public class ProgramTests
  {
    /// <summary>
    /// A new GUID for each test instance keeps tests from sharing a tree or a .wxs file.
    /// </summary>
    private string mTree = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    private void Make(params string[] files)
    {
      foreach (string file in files)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mTree, file)));
        // Each file's content is its own relative path.
        File.WriteAllText(Path.Combine(mTree, file), file);
      }
    }

    private string Run(int status)
    {
      StringWriter output = new StringWriter();
      Console.SetOut(output);
      Assert.Equal(status, mallow.Program.Main(new[] { mTree, mTree + ".wxs" }));
      // The pattern matches the underscore and 32 hex digits that AddNode appends, so File_
      // followed by hex becomes File.
      return Regex.Replace(output.ToString(), "_[0-9a-f]{32}", "");
    }

    [Fact]
    public void UsageError()
    {
      Assert.Equal(2, mallow.Program.Main(new[] { mTree }));
    }

    [Fact]
    public void NewDefinitionListsEveryFile()
    {
      Make("a", "sub/b", "sub/deep/c");
      string output = Run(1);
      // Each directory gets one added component holding its files, and a run on a new definition
      // exits with 1.
      Assert.EndsWith("\n  Added     Component Id=Component Path=.\n  Added     Component Id=Component Path=./sub\n  Added     Component Id=Component Path=./sub/deep\n", output);
      Assert.Contains("Name=\"c\" Source=\"" + mTree + "/sub/deep/c\"", File.ReadAllText(mTree + ".wxs"));
    }

    [Fact]
    public void UpdateReportsEveryChangeThenNone()
    {
      Make("a", "sub/b", "sub/c", "old/d", "keep/e");
      Run(1);
      File.Delete(mTree + "/sub/c");
      // Deleting old together with its file checks the depth-first removal of a whole subtree.
      Directory.Delete(mTree + "/old", true);
      Make("keep/f", "new/g");
      string output = Run(1);
      Assert.Contains("  Unchanged Component Id=Component Path=.\n  Changed   Component Id=Component Path=./keep\n  Removed   Component Id=Component Path=./old\n  Changed   Component Id=Component Path=./sub\n  Added     Component Id=Component Path=./new\n", output);
      Assert.Contains("  Removed   Directory Id=Directory Path=./old\n  Added     Directory Id=Directory Path=./new\n", output);
      Assert.Contains("  Added     File Id=File Component=Component Path=./keep/f\n  Removed   File Id=File Component=Component Path=./old/d\n", output);
      Assert.DoesNotContain("xmlns=\"\"", File.ReadAllText(mTree + ".wxs"));
      // A second run with nothing changed on disk must exit with 0.
      Assert.EndsWith("  No changes detected.\n", Run(0));
    }

    [Fact]
    public void NodesWithoutIdStay()
    {
      Make("kept");
      // A hand-written definition with no namespace and no Id attributes; gone must be removed
      // while the Component element is kept without an Id.
      File.WriteAllText(mTree + ".wxs", "<Wix><DirectoryRef><Component><File Name=\"kept\" /><File Name=\"gone\" /></Component></DirectoryRef></Wix>");
      string output = Run(1);
      Assert.Contains("  Changed   Component Id=(not found) Path=.\n", output);
      Assert.Contains("  Removed   File Id=(not found) Component=(not found) Path=./gone\n", output);
      Assert.Contains("<Component>", File.ReadAllText(mTree + ".wxs"));
    }
  }
}
