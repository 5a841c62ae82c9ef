/*
 * Each test gets its own Emldetach sandbox, which it deletes when done. The test writes small
 * multipart mails with Mail and Attachment, runs the program with -autorun and a few switches,
 * then checks files under out/ and the logs in out/.emldetach. Where a test runs twice in one
 * sandbox, the second run shares the first one's registry folder. So switches given only in the
 * first run, and its folders, still apply to the second.
 */
using System.IO;
using Xunit;
using static emldetach.Tests.Emldetach;

namespace emldetach.Tests
{
	/// <summary>One test a job of the command line: -autorun on small mails written here.</summary>
	public class JobTests
	{
		[Fact]
		public void ExtractSortsByTypeAndNumbersTheSameName()
		{
			using var run = new Emldetach();
			// Both one.eml and two.eml carry an a.pdf, so the second one saved is expected as
			// a(1).pdf.
			run.Write("one.eml", Mail("Alice <alice@example.com>", Attachment("a.pdf"), Attachment("b.docx", "application/msword")));
			run.Write("two.eml", Mail("Bob <bob@example.org>", Attachment("a.pdf")));
			// An attachment without a name is saved as a body part; parts whose names are too long are logged.
			string tooLong = new string('x', 300) + ".pdf";
			// The first part has attachment disposition but no name, so it stays among the body
			// parts. The second part has no disposition but gets a 304-character name from its
			// Content-Type.
			run.Write("three.eml", Mail("carol@example.com", "Content-Type: application/pdf\r\nContent-Disposition: attachment\r\n\r\nno name",
				"Content-Type: application/pdf; name=\"" + tooLong + "\"\r\n\r\ninline"));
			// Here the over-long name is a real attachment, the case the extraction error lines
			// below expect.
			run.Write("four.eml", Mail("carol@example.com", Attachment(tooLong)));
			// -sorton puts each file in a folder named after its type; scraping is left at its
			// default.
			run.AutoRun("-sorton");

			Assert.Equal("content of a.pdf", File.ReadAllText(run.Output("pdf/a.pdf")));
			Assert.True(File.Exists(run.Output("pdf/a(1).pdf")));
			// b.docx is sent as application/msword, and the test expects it under unknown rather
			// than a docx or doc folder.
			Assert.True(File.Exists(run.Output("unknown/b.docx")));
			Assert.True(File.Exists(run.Output("text_plain/unknown.text.plain")));
			Assert.Equal("no name", File.ReadAllText(run.Output("application_pdf/unknown.application.pdf")));
			// Four attachments and the text bodies of all but four.eml (scrape is on by default).
			Assert.Contains("Attachments   Saved 7 ", run.Log("emldetach.log"));
			// One log holds the totals, the other the progress and problem lines.
			Assert.Contains("Process Started", run.Log("emldetach-run.log"));
			Assert.Contains("Problem encountered while extracting an attachment", run.Log("emldetach-run.log"));
			Assert.Contains("Error during attachment extraction", run.Log("emldetach-run.log"));
		}

		[Fact]
		public void SubDirectoriesAreReadOnlyWhenOn()
		{
			using var run = new Emldetach();
			run.Write("top.eml", Mail("alice@example.com", Attachment("top.pdf")));
			run.Write("sub/deep.eml", Mail("alice@example.com", Attachment("deep.pdf")));
			// All three switches are stored for the next run in this sandbox.
			run.AutoRun("-sortoff", "-scrapeoff", "-subdirsoff");
			Assert.True(File.Exists(run.Output("top.pdf")));
			Assert.False(File.Exists(run.Output("deep.pdf")));

			// Only the subdirectory switch changes; sorting and scraping stay off from the stored
			// settings.
			run.AutoRun("-subdirson");
			Assert.True(File.Exists(run.Output("deep.pdf")));

			// A user who may not write the registry nor the mails, with a folder they cannot read.
			using var user = new Emldetach();
			user.Write("top.eml", Mail("alice@example.com", Attachment("top.pdf")));
			user.Write("open/deep.eml", Mail("alice@example.com", Attachment("deep.pdf")));
			Directory.CreateDirectory(Path.Combine(user.In, "locked"));
			// With no permission bits, only root could still list this folder, and AsUser takes
			// root away.
			File.SetUnixFileMode(Path.Combine(user.In, "locked"), UnixFileMode.None);
			// Called after the mails are written, so that when run as root the files stay root's
			// and nobody can read but not change them.
			user.AsUser();
			user.AutoRun("-sortoff", "-scrapeoff", "-subdirson");
			Assert.True(File.Exists(user.Output("top.pdf")));
			Assert.True(File.Exists(user.Output("deep.pdf")));
			Assert.Contains("Folder Access Problem", user.Log("emldetach-run.log"));
			// in/, open/ and locked/ make three, so the unreadable folder still counts as read.
			Assert.Contains("Directories    Read 3 ", user.Log("emldetach.log"));
		}

		[Fact]
		public void SortBySenderMakesAFolderPerAddressAndTurnsSortByTypeOff()
		{
			using var run = new Emldetach();
			run.Write("one.eml", Mail("Alice <alice@example.com>", Attachment("a.pdf")));
			run.Write("two.eml", Mail("bob@example.org", Attachment("b.pdf")));
			// Both sort switches are on, yet no type folder may appear: sorting by sender wins.
			run.AutoRun("-sorton", "-sortsenderon", "-scrapeoff");

			Assert.True(File.Exists(run.Output("alice@example.com/a.pdf")));
			Assert.True(File.Exists(run.Output("bob@example.org/b.pdf")));
			Assert.False(Directory.Exists(run.Output("pdf")));
		}

		[Fact]
		public void ScrapeSavesUnnamedBodyPartsOnlyWhenOn()
		{
			using var run = new Emldetach();
			// The html part has neither name nor disposition, so only scraping saves it.
			run.Write("one.eml", Mail("alice@example.com", "Content-Type: text/html\r\n\r\n<p>hi</p>", Attachment("a.pdf")));
			run.AutoRun("-sortoff", "-scrapeoff");
			Assert.True(File.Exists(run.Output("a.pdf")));
			Assert.False(File.Exists(run.Output("unknown.text.plain")));

			// Sorting stays off from the stored settings; the text body ends with CRLF before the
			// boundary, hence the Trim.
			run.AutoRun("-scrapeon");
			Assert.Equal("hello", File.ReadAllText(run.Output("unknown.text.plain")).Trim());
			Assert.True(File.Exists(run.Output("unknown.text.html")));
		}

		[Fact]
		public void NestedMessagesHaveTheirAttachmentsSaved()
		{
			using var run = new Emldetach();
			// A named message attachment is saved whole as fwd.eml, and its own attachment is
			// expected to be saved as well.
			string attached = "Content-Type: message/rfc822; name=\"fwd.eml\"\r\nContent-Disposition: attachment; filename=\"fwd.eml\"\r\n\r\n"
				+ Mail("carol@example.com", Attachment("deep.pdf"));
			// Forwarded inline, as a body part with a name and as one without.
			string named = "Content-Type: message/rfc822; name=\"inline.eml\"\r\n\r\n" + Mail("dave@example.com", Attachment("inner.pdf"));
			// Without a name the forwarded message is saved under its MIME type, and bare.pdf
			// inside it must still come out.
			string unnamed = "Content-Type: message/rfc822\r\n\r\n" + Mail("erin@example.com", Attachment("bare.pdf"));
			run.Write("one.eml", Mail("alice@example.com", attached, named, unnamed));
			run.AutoRun("-sorton", "-scrapeon");

			Assert.True(File.Exists(run.Output("eml/fwd.eml")));
			Assert.Equal("content of deep.pdf", File.ReadAllText(run.Output("pdf/deep.pdf")));
			Assert.True(File.Exists(run.Output("eml/inline.eml")));
			Assert.True(File.Exists(run.Output("pdf/inner.pdf")));
			Assert.True(File.Exists(run.Output("message_rfc822/unknown.message.rfc822")));
			Assert.True(File.Exists(run.Output("pdf/bare.pdf")));
			Assert.DoesNotContain("Problem", run.Log("emldetach-run.log"));
		}

		[Fact]
		public void ZipsAreUnpackedAndABrokenOneIsLogged()
		{
			using var run = new Emldetach();
			// With sorting off, the entry's folder inside the zip must not appear in the output.
			run.Zip("mails.zip", ("folder/z.eml", Mail("alice@example.com", Attachment("z.pdf"))));
			// Not a zip at all, yet it is counted among the two zips read, and the problem is
			// logged.
			run.Write("broken.zip", "not a zip");
			run.AutoRun("-sortoff", "-scrapeoff");

			Assert.Equal("content of z.pdf", File.ReadAllText(run.Output("z.pdf")));
			Assert.Contains("Zips           Read 2 ", run.Log("emldetach.log"));
			Assert.Contains("Found problematic zip file", run.Log("emldetach-run.log"));
		}

		[Fact]
		public void StatisticsCountPerSenderAndTypeOnlyWhenOn()
		{
			using var run = new Emldetach();
			run.Write("one.eml", Mail("Alice <alice@example.com>", Attachment("a.pdf"), Attachment("b.pdf")));
			run.Write("two.eml", Mail("Alice <alice@example.com>", Attachment("c.pdf"), Attachment("d.doc", "application/msword")));
			run.AutoRun("-sorton", "-scrapeoff", "-statson");

			Assert.Equal("alice@example.com,4", run.Log("sender.log").Trim());
			// pdf counts a, b and c from both mails; doc counts d.doc.
			Assert.Equal(new[] { "pdf,3", "doc,1" }, run.Log("type.log").Trim().Split('\n'));
			Assert.Equal(new[] { "alice@example.com,Alice,pdf,3", "alice@example.com,Alice,doc,1" }, run.Log("sendertype.log").Trim().Split('\n'));

			// Deleting the file first lets the next check show that the -statsoff run wrote
			// nothing.
			File.Delete(run.Output(".emldetach/sender.log"));
			run.AutoRun("-statsoff");
			Assert.False(File.Exists(run.Output(".emldetach/sender.log")));
		}

		[Fact]
		public void SettingsStoredByOneRunAreUsedByTheNext()
		{
			using var run = new Emldetach();
			run.Write("one.eml", Mail("alice@example.com", Attachment("a.pdf")));
			run.Write("sub/two.eml", Mail("alice@example.com", Attachment("b.pdf")));
			// The output is cleared after this run so the next check sees only what the bare run
			// writes.
			run.AutoRun("-sortsenderon", "-scrapeoff", "-subdirsoff");
			Directory.Delete(run.Out, true);
			Directory.CreateDirectory(run.Out);

			// No folders or switches are given: all of them come from the registry the first run
			// wrote.
			Assert.Equal(0, run.Run("-autorun"));
			Assert.True(File.Exists(run.Output("alice@example.com/a.pdf")));
			Assert.False(File.Exists(run.Output("alice@example.com/unknown.text.plain")));
			// Subdirectories are still off, so sub/two.eml is not read.
			Assert.False(File.Exists(run.Output("alice@example.com/b.pdf")));
		}

		[Fact]
		public void AStoredFolderThatIsGoneStopsTheRun()
		{
			using var run = new Emldetach();
			// A run with the default switches, only to store the in/ and out/ paths.
			run.AutoRun();
			Directory.Delete(run.In);

			// The exit code stays 0 even though the stored input path no longer exists.
			Assert.Equal(0, run.Run("-autorun"));
			Assert.Contains("Invalid Input Path :" + run.In + "/", run.Log("emldetach-run.log"));

			// With no output folder there is no run log either, and logging must not create the folder.
			Directory.Delete(run.Out, true);
			// Both stored folders are now gone.
			Assert.Equal(0, run.Run("-autorun"));
			Assert.False(Directory.Exists(run.Out));
		}
	}
}
