/*
 * Reads an INI-style text file into link entries and key=value settings, and writes it back. Load
 * sends every line it consumes through ReadLine, which keeps the raw text in lineList. It splits
 * [Link] lines into the index-aligned textArray and urlArray, and [Configuration] and [Debug]
 * pairs into confArray. Replace edits only lineList and Save rewrites the file from it, so Conf
 * keeps returning values from the last Load. The lists are never cleared, so a second Load on one
 * instance appends to them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace SFCardViewer
{
	public class ConfData
	{
		private string dataName;
		private string dataValue;

		public ConfData(string name, string value)
		{
			dataName = name;
			dataValue = value;
		}

		public string DataName
		{
			get
			{
				return dataName;
			}
			set
			{
				dataName = value;
			}
		}

		public string DataValue
		{
			get
			{
				return dataValue;
			}
			set
			{
				dataValue = value;
			}
		}
	}

	/// <summary>
	/// リンク・設定ファイルの読み書きを行います。
	/// </summary>
	public class LinkConf
	{
		// 企業リンク名最大文字数
		public const int MAX_LEN_LINK_COMPANY_NAME = 20;
		// 企業リンクURL最大文字数
		public const int MAX_LEN_LINK_COMPANY_URL = 256;
		// 企業リンク最大数
		public const int MAX_LINK_COUNT = 100;

		private string FileName;
		private ArrayList urlArray;
		private ArrayList textArray;
		private ArrayList confArray;
		private ArrayList lineList;

		public LinkConf(string fileName)
		{
			FileName = fileName;
			urlArray = new ArrayList();
			textArray = new ArrayList();
			confArray = new ArrayList();
			lineList = new ArrayList();
		}

		/// <summary>
		/// Every line Load reads comes through here, so lineList holds the file in order; the null
		/// at end of stream is not stored.
		/// </summary>
		public string ReadLine(StreamReader sr)
		{
			string tmpStr = sr.ReadLine();
			if (tmpStr != null)
			{
				lineList.Add(tmpStr);
			}
			return tmpStr;
		}

		public void Load()
		{
			int cont;
			string data;
			string[] val;
			char[] delim;
			string[] subval;

			string tmpText;
			string tmpUrl;

			// A missing file is not an error: Load returns with all lists empty, and a later
			// Replace then starts lineList with a [Configuration] header.
			if (File.Exists(Path.GetFullPath(this.FileName)) == false)
			{
				return;
			}

			try
			{
				FileStream fs = new FileStream(Path.GetFullPath(FileName), FileMode.Open, FileAccess.Read);
				using (fs)
				{
					StreamReader sr = new StreamReader(fs, MainForm.StringEncoding);
					using (sr)
					{
						while ((data = ReadLine(sr)) != null)
						{
							switch (data)
							{
								case "[Link]":
									cont = 0;
									// Reads at most MAX_LINK_COUNT (100) lines after [Link]; lines
									// not starting with "No" also use up the count, and any
									// further lines fall through to the outer loop. It stops before
									// the next section header, which the outer switch then reads.
									while (cont < MAX_LINK_COUNT && sr.Peek() != '[')
									{
										if ((data = ReadLine(sr)) != null)
										{
											if (data.StartsWith("No"))
											{
												delim = new char[]{'='};
												val = data.Split(delim, 2);
												if (val.Length == 2)
												{
													// A value starting with "-" adds a "-" item to both
													// lists. If it also has a comma, the block below
													// adds a second item, so "No1=-,x" yields one item
													// "-" and then one with text "-" and URL "x".
													if (val[1].StartsWith("-"))
													{
														textArray.Add("-");
														urlArray.Add("-");
													}
													if (val.Length == 2)
													{
														delim[0] = ',';
														subval = val[1].Split(delim, 2);
														if (subval.Length == 2)
														{
															tmpText = subval[0];
															tmpUrl = subval[1];

															// 企業名の文字数が最大文字数を超えた場合は切り詰める
															if (subval[0].Length > MAX_LEN_LINK_COMPANY_NAME) {
																// Only the stored copies are shortened, to 20 and
																// 256 characters; the raw line in lineList keeps its
																// full length.
																tmpText = tmpText.Substring(0, MAX_LEN_LINK_COMPANY_NAME);
															}
															// 企業URLの文字数が最大文字数を超えた場合は切り詰める
															if (subval[1].Length > MAX_LEN_LINK_COMPANY_URL) {
																tmpUrl = tmpUrl.Substring(0, MAX_LEN_LINK_COMPANY_URL);
															}

															textArray.Add(tmpText);
															urlArray.Add(tmpUrl);
														}
													}
												}
												cont++;
											}
											else
											{
												cont++;
											}
										}
										else
										{
											break;
										}
									}
									break;
								case "[Configuration]":
									// Runs to the end of the file or up to the next "[" line; that
									// header is left for the outer switch.
									while (sr.Peek() != '[' && (data = ReadLine(sr)) != null)
									{
										delim = new char[]{'='};
										val = data.Split(delim, 2);
										if (val.Length == 2)
										{
											// Repeated names are all kept, but Conf returns the
											// first one found.
											confArray.Add(new ConfData(val[0], val[1]));
										}
									}
									break;
								case "[Debug]":
									while (sr.Peek() != '[' && (data = ReadLine(sr)) != null)
									{
										delim = new char[]{'='};
										val = data.Split(delim, 2);
										if (val.Length == 2)
										{
											// [Debug] pairs share confArray with [Configuration],
											// so a name found in both sections resolves to
											// whichever came first in the file.
											confArray.Add(new ConfData(val[0], val[1]));
										}
									}
									break;
								default:
									break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message);
			}
		}

		public void Save()
		{
			int cont;

			try
			{
				// FileMode.Create truncates any existing file, so the output is exactly lineList
				// minus its empty lines, which every save drops.
				FileStream fs = new FileStream(Path.GetFullPath(FileName), FileMode.Create, FileAccess.Write);
				using (fs)
				{
					StreamWriter sw = new StreamWriter(fs, MainForm.StringEncoding);
					using (sw)
					{
						for (cont = 0; cont < lineList.Count; cont++)
						{
							string tmpStr = lineList[cont].ToString();
							if(tmpStr.Length != 0)
							{
								sw.WriteLine(tmpStr);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		public int Count
		{
			get
			{
				return textArray.Count;
			}
		}

		public string Text(int index)
		{
			if ((index < 0) || (index >= this.textArray.Count))
			{
				return "";
			}

			return textArray[index] as string;
		}

		public string Url(int index)
		{
			// The bound is checked against textArray; both lists grow together, so it fits
			// urlArray too.
			if ((index < 0) || (index >= this.textArray.Count))
			{
				return "";
			}

			return urlArray[index] as string;
		}

		/// <summary>
		/// Replaces the first line anywhere in lineList that starts with text by text=value and
		/// returns the old line. The test is a prefix match, so text "Size" also matches
		/// "SizeMax=3". With no match it appends text=value, preceded by a [Configuration] line if
		/// none exists, and returns an empty string.
		/// </summary>
		public string Replace(string text, string value)
		{
			bool foundConfiguration = false;
			int cont;
			string str;
			for (cont = 0; cont < lineList.Count; cont ++)
			{
				str = (string)lineList[cont];
				// テキストが先頭にあるかどうか
				if (str.IndexOf(text, 0, str.Length) == 0)
				{
					lineList.RemoveAt(cont);
					lineList.Insert(cont, text + "=" + value);
					return str;
				}
				else
				{
					if (str == "[Configuration]")
					{
						foundConfiguration = true;
					}
				}
			}

			if (foundConfiguration == false)
			{
				lineList.Add("[Configuration]");
			}

			lineList.Add(text + "=" + value);

			return "";
		}

		public string Conf(string text)
		{
			int cont;
			ConfData cf;
			
			for (cont = 0; cont < this.confArray.Count; cont ++)
			{
				cf = this.confArray[cont] as ConfData;
				if (cf.DataName == text)
				{
					return cf.DataValue;
				}
			}

			return "";
		}
	}
}
