using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace emldetach.Tests
{
	/// <summary>
	/// A folder of its own for one test: in/ for the mails, out/ for the output, and its own temp path
	/// and Mono registry, so that the settings one run stores reach only the next run of the same test.
	/// </summary>
	public sealed class Emldetach : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "emldetach-tests", Guid.NewGuid().ToString("N"));
		public string In => Path.Combine(Root, "in");
		public string Out => Path.Combine(Root, "out");
		/// <summary>What Mono printed to standard error in the last run.</summary>
		public string Errors = "";
		/// <summary>Set by AsUser where the tests run as root: the copy of the program that nobody runs.</summary>
		private string userExe;

		public Emldetach()
		{
			Directory.CreateDirectory(In);
			Directory.CreateDirectory(Out);
			Directory.CreateDirectory(Path.Combine(Root, "tmp"));
		}

		/// <summary>Starts the built emldetach.exe under Mono as a user would, and returns its exit code.</summary>
		public int Run(params string[] switches)
		{
			var start = new ProcessStartInfo("mono") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			if (userExe != null)
			{
				start.FileName = "setpriv";
				foreach (string one in new[] { "--reuid=nobody", "--regid=nogroup", "--clear-groups", "mono" })
				{
					start.ArgumentList.Add(one);
				}
			}
			start.ArgumentList.Add(userExe ?? Exe);
			foreach (string one in switches)
			{
				start.ArgumentList.Add(one);
			}
			start.Environment["MONO_IOMAP"] = "all";
			start.Environment["TMPDIR"] = Path.Combine(Root, "tmp");
			start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
			if (userExe != null && File.Exists(Path.Combine(Root, "bin", "Xauthority")))
			{
				start.Environment["XAUTHORITY"] = Path.Combine(Root, "bin", "Xauthority");
			}
			using Process process = Process.Start(start)!;
			process.StandardOutput.ReadToEndAsync();
			var errors = process.StandardError.ReadToEndAsync();
			// A modal box (trial limit, bad path, error) blocks until closed.
			if (!process.WaitForExit(60000))
			{
				process.Kill(true);
				throw new TimeoutException("emldetach did not finish; a box is likely waiting.");
			}
			Errors = errors.Result;
			return process.ExitCode;
		}

		/// <summary>-autorun with the in/ and out/ folders, the way the README shows it.</summary>
		public void AutoRun(params string[] switches)
		{
			int code = Run(new[] { "-autorun", "-inpath=" + In + "/", "-outpath=" + Out + "/" }.Concat(switches).ToArray());
			Assert.True(code == 0, "exit code " + code + ": " + Errors);
		}

		/// <summary>
		/// The runs that follow are a user's who may not write the machine registry (a LocalMachine
		/// folder as Debian ships it, read-only) nor the mails: where the tests run as root, nobody runs
		/// a copy of the program.
		/// </summary>
		public void AsUser()
		{
			string machine = Path.Combine(Root, "reg", "LocalMachine");
			Directory.CreateDirectory(machine);
			File.SetUnixFileMode(machine, (UnixFileMode)Convert.ToInt32("555", 8));
			if (Environment.UserName != "root")
			{
				return;
			}
			foreach (string folder in new[] { Out, Path.Combine(Root, "tmp") })
			{
				File.SetUnixFileMode(folder, (UnixFileMode)Convert.ToInt32("777", 8));
			}
			Directory.CreateDirectory(Path.Combine(Root, "bin"));
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Exe)!))
			{
				File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
			}
			userExe = Path.Combine(Root, "bin", "emldetach.exe");
			// xvfb-run's cookie for the display is root's own file.
			string cookie = Environment.GetEnvironmentVariable("XAUTHORITY");
			if (cookie != null)
			{
				File.Copy(cookie, Path.Combine(Root, "bin", "Xauthority"));
				File.SetUnixFileMode(Path.Combine(Root, "bin", "Xauthority"), (UnixFileMode)Convert.ToInt32("644", 8));
			}
		}

		public void Write(string name, string text)
		{
			string path = Path.Combine(In, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path)!);
			File.WriteAllText(path, text);
		}

		public void Zip(string name, params (string Name, string Text)[] entries)
		{
			using ZipArchive zip = ZipFile.Open(Path.Combine(In, name), ZipArchiveMode.Create);
			foreach (var entry in entries)
			{
				using var writer = new StreamWriter(zip.CreateEntry(entry.Name).Open());
				writer.Write(entry.Text);
			}
		}

		public string Output(string name) => Path.Combine(Out, name);
		public string Log(string name) => File.ReadAllText(Path.Combine(Out, ".emldetach", name));

		/// <summary>A multipart mail with a text body and the given parts.</summary>
		public static string Mail(string from, params string[] parts)
		{
			string boundary = "b" + Guid.NewGuid().ToString("N");
			return "From: " + from + "\r\nTo: archive@example.net\r\nSubject: test\r\nMIME-Version: 1.0\r\n"
				+ "Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n"
				+ "--" + boundary + "\r\nContent-Type: text/plain\r\n\r\nhello\r\n"
				+ string.Concat(parts.Select(part => "--" + boundary + "\r\n" + part + "\r\n"))
				+ "--" + boundary + "--\r\n";
		}

		/// <summary>An attachment whose content is "content of" and its name.</summary>
		public static string Attachment(string name, string type = "application/pdf")
		{
			return "Content-Type: " + type + "; name=\"" + name + "\"\r\nContent-Disposition: attachment; filename=\"" + name + "\"\r\n\r\ncontent of " + name;
		}

		private static string Exe
		{
			get
			{
				// bin/<Configuration>/net10.0/ of this project; the program is built in the same configuration.
				var here = new DirectoryInfo(AppContext.BaseDirectory);
				string configuration = here.Parent!.Name;
				DirectoryInfo root = here;
				while (!File.Exists(Path.Combine(root.FullName, "emldetach.slnx")))
				{
					root = root.Parent!;
				}
				return Path.Combine(root.FullName, "src", "bin", configuration, "net48", "emldetach.exe");
			}
		}

		public void Dispose()
		{
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
