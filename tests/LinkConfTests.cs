/*
 * Tests LinkConf against a temporary ini file written in Shift_JIS and deleted in Dispose. It
 * checks that link entries and configuration values are read in either section order, that a
 * replaced value survives Save and a fresh Load, and that a missing file gives no links and empty
 * values.
 */
using System;
using System.IO;
using Xunit;

namespace SFCardViewer.Tests
{
	/// <summary>
	/// リンク・設定ファイル (LinkConf) の読み書きのテスト
	/// </summary>
	public class LinkConfTests : IDisposable
	{
		private readonly string file = Path.Combine(Path.GetTempPath(), "LinkConf-" + Guid.NewGuid().ToString("N") + ".ini");

		public void Dispose()
		{
			// File.Delete does not throw when the file is absent, so cleanup also works for the
			// missing-file test.
			File.Delete(file);
		}

		private LinkConf Load(params string[] lines)
		{
			File.WriteAllLines(file, lines, MainForm.StringEncoding);
			LinkConf conf = new LinkConf(file);
			conf.Load();
			return conf;
		}

		private static readonly string[] LinkSection = {
			"[Link]",
			"No1=ＪＲ東日本,https://a.example/",
			"No2=-",
			"No3=一二三四五六七八九十一二三四五六七八九十一,https://b.example/"
		};

		private static readonly string[] ConfigurationSection = { "[Configuration]", "PollingTimeout=1500" };

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void BothSectionsAreReadInEitherOrder(bool linkFirst)
		{
			// The section chosen by linkFirst is copied first, and the other one is placed right
			// after it.
			string[] lines = new string[LinkSection.Length + ConfigurationSection.Length];
			(linkFirst ? LinkSection : ConfigurationSection).CopyTo(lines, 0);
			(linkFirst ? ConfigurationSection : LinkSection).CopyTo(lines, linkFirst ? LinkSection.Length : ConfigurationSection.Length);
			LinkConf conf = Load(lines);

			// The separator counts as an entry, so three entries give 3.
			Assert.Equal(3, conf.Count);
			Assert.Equal("ＪＲ東日本", conf.Text(0));
			Assert.Equal("https://a.example/", conf.Url(0));
			Assert.Equal("-", conf.Url(1));
			Assert.Equal("一二三四五六七八九十一二三四五六七八九十", conf.Text(2));
			Assert.Equal("1500", conf.Conf("PollingTimeout"));
		}

		[Fact]
		public void ReplacedValueIsReadBackAfterSave()
		{
			LinkConf conf = Load(LinkSection);
			// Replace returns the previous value, which is empty because the key is absent. After
			// Save, the key is stored next to the links.
			Assert.Equal("", conf.Replace("PollingTimeout", "2500"));
			conf.Save();

			LinkConf again = new LinkConf(file);
			again.Load();
			Assert.Equal("2500", again.Conf("PollingTimeout"));
			Assert.Equal(3, again.Count);
		}

		[Fact]
		public void MissingFileGivesNoLinksAndEmptyValues()
		{
			LinkConf conf = new LinkConf(file);
			conf.Load();
			Assert.Equal(0, conf.Count);
			Assert.Equal("", conf.Conf("PollingTimeout"));
		}
	}
}
