/*
 * Tests Zipper round trips and failures. It zips a list of files, a single file or a whole folder
 * and unzips them into an out folder. A truncated or missing archive makes UnZip return false and
 * leave the cause in LastException.
 */
using System.IO;
using Xunit;

namespace ElneFen.Tests
{
	public class ZipperTests
	{
		[Fact]
		public void ZipsFilesAndUnzipsThemToTheSameBytes()
		{
			string Folder = Files.NewFolder();
			File.WriteAllText(Folder + "a.txt", "first file");
			// Bytes 0 and 255 check that binary content comes back unchanged.
			File.WriteAllBytes(Folder + "b.bin", new byte[] { 0, 1, 2, 255 });

			Assert.True(new Zipper(Folder + "both.zip", new string[] { Folder + "a.txt", Folder + "b.bin" }).Zip());
			Assert.True(new Zipper(Folder + "both.zip").UnZip(Folder + "out/"));

			Assert.Equal("first file", File.ReadAllText(Folder + "out/a.txt"));
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Folder + "out/b.bin"));
		}

		[Fact]
		public void ZipsAFileThatIsOpenForReading()
		{
			string Folder = Files.NewFolder();
			File.WriteAllText(Folder + "a.txt", "first file");

			// Another stream holds the file open with FileShare.Read, so Zip succeeds only if it
			// can read a file that is already open for reading.
			using (new FileStream(Folder + "a.txt", FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.True(new Zipper(Folder + "a.zip", Folder + "a.txt").Zip());

			Assert.True(new Zipper(Folder + "a.zip").UnZip(Folder + "out/"));
			Assert.Equal("first file", File.ReadAllText(Folder + "out/a.txt"));
		}

		[Fact]
		public void UnzipOfATruncatedArchiveFails()
		{
			string Folder = Files.NewFolder();
			File.WriteAllText(Folder + "a.txt", "first file");
			File.WriteAllText(Folder + "b.txt", "second file");
			Assert.True(new Zipper(Folder + "both.zip", new string[] { Folder + "a.txt", Folder + "b.txt" }).Zip());
			byte[] Bytes = File.ReadAllBytes(Folder + "both.zip");
			// A ZIP local file header has 30 fixed bytes before the entry name, so this is where
			// b.txt's header begins. Keeping just 10 bytes of that header leaves a broken second
			// entry and no central directory.
			int Second = System.Text.Encoding.ASCII.GetString(Bytes).IndexOf("b.txt") - 30;
			System.Array.Resize(ref Bytes, Second + 10);
			File.WriteAllBytes(Folder + "both.zip", Bytes);

			Zipper z = new Zipper(Folder + "both.zip");
			Assert.False(z.UnZip(Folder + "out/"));
			Assert.NotNull(z.LastException);
		}

		[Fact]
		public void ZipsADirectoryWithItsSubfolders()
		{
			string Folder = Files.NewFolder();
			Directory.CreateDirectory(Folder + "data/sub");
			File.WriteAllText(Folder + "data/top.txt", "top");
			File.WriteAllText(Folder + "data/sub/low.txt", "low");

			Zipper z = new Zipper(Folder + "data.zip");
			Assert.True(z.ZipDirectory(Folder + "data"));
			Assert.True(z.UnZip(Folder + "out/"));

			// The entries keep the folder name data as their top level, with its subfolder below
			// it.
			Assert.Equal("top", File.ReadAllText(Folder + "out/data/top.txt"));
			Assert.Equal("low", File.ReadAllText(Folder + "out/data/sub/low.txt"));
		}

		[Fact]
		public void UnzipOfAMissingFileFails()
		{
			Zipper z = new Zipper(Files.NewFolder() + "missing.zip");
			Assert.False(z.UnZip(Files.NewFolder()));
			// A missing archive gives false, and the message says the file cannot be found.
			Assert.Contains("cannot be found", z.LastException.Message);
		}
	}
}
