/*
 * Converts a pipe-delimited text file into one XML document saved as isp.xml. Main checks the
 * arguments and sets up the shared line list and XML document, then runs three steps in order:
 * read, parse, write. The first line of the file is the header. The line after the first "-------"
 * line is the employer record. The lines after the first "######" line are employee records. Every
 * method works on the static pInput and pOut, so both must be created before the read and parse
 * steps run.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

namespace isp
{
	class ispConv
	{
		/// <summary>
		/// Every element, the root included, is created in this namespace. Child elements therefore
		/// share the root's default namespace and are not written with empty namespace
		/// declarations.
		/// </summary>
		const string _URI = "http://mfcr.cz/schemas/2004/ISP/1.6/";
		const string _version = "1.6";
		
		/// <summary>
		/// Holds the raw input lines in file order, blank lines included. Every parse step looks up
		/// lines by index here.
		/// </summary>
		static StringCollection pInput = null;
		/// <summary>
		/// The single output document that every step adds nodes to.
		/// </summary>
		static XmlDocument pOut = null;

		[STAThread]
		static void Main(string[] args)
		{
			// Any failure, whether bad arguments, a missing file, a malformed record or an I/O
			// error, ends up in the catch below as a printed message. The program then still waits
			// for Enter.
			try
			{
				if (args.Length < 2)
				{
					throw new Exception("Neplatné parametry.\nPoužití aplikace:\n\nISP vstup výstup\nKde vstup - jméno zdrojového souboru včetně cesty\n    výstup - cesta k adresáři pro uložení výstupního souboru");
				}
				if (!File.Exists(args[0]))
				{
					throw new Exception(String.Format("Vstupní soubor \"{0}\" nebyl nalezen.",args[0]));
				}

				// These statics start as null and must exist before ReadSourceFile and the parse
				// steps use them.
				pInput = new StringCollection();
				pOut = new XmlDocument();

				// vytvoreni hlavicky xml
				XmlProcessingInstruction pi = pOut.CreateProcessingInstruction("xml","version=\"1.0\" encoding=\"utf-8\" ");
				pOut.AppendChild(pi);

				// The root is appended right after the declaration. ParseSource later reads it
				// back through DocumentElement.
				XmlElement isp = pOut.CreateElement("ISP",_URI);
				isp.SetAttribute("verze",_version);
				pOut.AppendChild(isp);

				ReadSourceFile(args[0]);
				ParseSource();
				WriteOutput(args[1]);
			}
			catch (Exception ex)
			{
				Console.WriteLine("**CHYBA: "+ex.Message);
			}
			WaitForEnd();

		}

		static void WaitForEnd()
		{
			Console.WriteLine("\n\nStiskněte Enter pro ukončení");
			Console.ReadLine();
		}

		/// <summary>
		/// Builds the target path by adding a backslash only if one is missing. For example,
		/// "C:\out" and "C:\out\" both give "C:\out\isp.xml". The directory is created first if it
		/// does not exist.
		/// </summary>
		static void WriteOutput(string Path)
		{
			// vytvoreni vystupniho adresare
			if (!Directory.Exists(Path))
			{
				Directory.CreateDirectory(Path); 
			}
			// vytvoreni full namu
			string fullName = Path;
			if (!fullName.EndsWith(@"\"))
			{
				fullName += @"\";
			}
			fullName += @"isp.xml";
			pOut.Save(fullName);
			Console.WriteLine("Výstup byl uložen do \"{0}\".",fullName);
		}

		static void ReadSourceFile(string FileName)
		{
			Console.WriteLine("Načítá se vstupní soubor \"{0}\"...",FileName);
			// The input is decoded as windows-1250, so the source file must be in that code page
			// for accented characters to come through correctly.
			using (StreamReader sr = new StreamReader(FileName,Encoding.GetEncoding("windows-1250")))
			{
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					pInput.Add(line);
				}
			}
		}

		/// <summary>
		/// Trims both the element name and the text, so " 2004 " is written as "2004". The element
		/// is not attached to anything; the caller must append it.
		/// </summary>
		static XmlElement AddNode(string Name, string Value)
		{
			XmlElement xmlElement = pOut.CreateElement(Name.Trim(), _URI);
			XmlText text = pOut.CreateTextNode(Value.Trim());
			xmlElement.AppendChild(text);

			return xmlElement;
		}


		/// <summary>
		/// Writes the header fields directly under the root. The company fields and then one child
		/// per employee go into the employer element, which is appended to the root last.
		/// </summary>
		static void ParseSource()
		{
			if (pInput.Count == 0)
			{
				throw new Exception("Zdrojový soubor neobsahuje data.");
			}


			XmlElement isp = pOut.DocumentElement;
			ProcessIsp(isp);

			XmlElement zamestnavatel = pOut.CreateElement("zamestnavatel",_URI);
			ProcessCompany(zamestnavatel);
			ProcessEmployees(zamestnavatel);

			// pricteme zaměstnavatele k isp
			isp.AppendChild(zamestnavatel);
		}

		static void ProcessIsp(XmlElement Node)
		{
			Console.WriteLine("Zpracovává se hlavička...");
			// nacteme hlavicka
			System.String[] header = pInput[0].Split('|');
			// The split must give exactly 8 fields. For example, "a|b|c" gives 3 fields and stops
			// the conversion.
			if (header.Length != 8)
			{
				throw new Exception(String.Format("Hlavička zdrojového souboru obsahuje pouze {0} položek.",header.Length));
			}

			Node.AppendChild(AddNode("rok",header[0]));
			Node.AppendChild(AddNode("AA0226",header[1]));
			Node.AppendChild(AddNode("ICOpredkladatele",header[2]));
			Node.AppendChild(AddNode("predkladatel",header[3]));
			Node.AppendChild(AddNode("autor",header[4]));
			Node.AppendChild(AddNode("mail",header[5]));
			Node.AppendChild(AddNode("telefon",header[6]));
			// The eighth field is parsed using the current culture's date rules. It is written as
			// year-month-day, a 'T', then 24-hour time with seconds.
			Node.AppendChild(AddNode("vytvoreno",DateTime.Parse(header[7]).ToString("yyyy-MM-ddTHH:mm:ss")));


		}

		static void ProcessCompany(XmlElement Node)
		{
			Console.WriteLine("Zpracovává se zaměstnavatel...");
			// zaznam zamestnavatele -> radek za oddelovacem -------
			int companyPos = -1;
			// Only the first line that starts with "-------" counts. The record is the line right
			// after it.
			for (int i = 0; i < pInput.Count; i++)
			{
				if (pInput[i].IndexOf("-------") == 0)
				{
					companyPos = i;
					break;
				}
			}
			if (companyPos == -1)
			{
				throw new Exception("Nebyl nalezen zaměstnavatel.");
			}
			companyPos++;

			System.String[] company = pInput[companyPos].Split('|');
			// The employer line must split into exactly 11 fields, which map in order to the 11
			// elements below.
			if (company.Length!= 11)
			{
				throw new Exception(String.Format("Záznam zaměstnavatele obsahuje pouze {0} položek",company.Length));
			}

			Node.AppendChild(AddNode("AA0017",company[0]));
			Node.AppendChild(AddNode("AA0113",company[1]));
			Node.AppendChild(AddNode("AA0019",company[2]));
			Node.AppendChild(AddNode("AA0179",company[3]));
			Node.AppendChild(AddNode("AA0110",company[4]));
			Node.AppendChild(AddNode("AA0116",company[5]));
			Node.AppendChild(AddNode("AA0123",company[6]));
			Node.AppendChild(AddNode("AA0114",company[7]));
			Node.AppendChild(AddNode("AA0115",company[8]));
			Node.AppendChild(AddNode("AA0118",company[9]));
			Node.AppendChild(AddNode("AA0119",company[10]));


		}

		static void ProcessEmployees(XmlElement Node)
		{
			Console.WriteLine("Zpracovávají se zaměstnanci...");
			// nalezeni zacatku oddelovace
			int startPos = -1;
			// The search starts from the top of the file, independent of where the employer record
			// was found. The "######" line itself is skipped.
			for (int i = 0; i < pInput.Count; i++)
			{
				if (pInput[i].IndexOf("######") == 0)
				{
					startPos = i;
					break;
				}
			}
			if (startPos == -1)
			{
				throw new Exception("Seznam zaměstnanců nebyl nalezen.");
			}

			// preskocime oddelovac
			startPos++;

			// zpracujeme jednotlive radky
			for (int i = startPos; i < pInput.Count; i++)
			{
				// The loop stops at a line starting with "******"; without that marker every row
				// to the end of the file is read as an employee.
				if (pInput[i].IndexOf("******")!=0)
				{
					System.String[] employee = pInput[i].Split('|');
					// Each employee line must split into exactly 58 fields. A blank line splits
					// into 1 field and also stops the conversion here. The reported row number is
					// 1-based, i+1.
					if (employee.Length != 58)
					{
						throw new Exception(String.Format("Záznam zaměstnance obsahuje {0} položek. Řádek {1}",employee.Length,i+1));
					}

					XmlElement zamestnanec = pOut.CreateElement("zamestnanec",_URI);
					zamestnanec.AppendChild(AddNode("AA0126",employee[0]));
					zamestnanec.AppendChild(AddNode("AA0231",employee[1]));
					zamestnanec.AppendChild(AddNode("AA0211",employee[2]));
					zamestnanec.AppendChild(AddNode("AA0223",employee[3]));
					zamestnanec.AppendChild(AddNode("AA0033",employee[4]));
					// Left-pads this field with zeros to 5 characters, so "42" becomes "00042".
					// Values that are already 5 or more characters stay unchanged.
					zamestnanec.AppendChild(AddNode("AA0013",employee[5].PadLeft(5,'0')));
					zamestnanec.AppendChild(AddNode("AA0125",employee[6]));
					zamestnanec.AppendChild(AddNode("AA0130",employee[7]));
					zamestnanec.AppendChild(AddNode("AA0131",employee[8]));
					zamestnanec.AppendChild(AddNode("AA0225",employee[9]));
					zamestnanec.AppendChild(AddNode("AA0216",employee[10]));
					zamestnanec.AppendChild(AddNode("AA0132",employee[11]));
					zamestnanec.AppendChild(AddNode("AA0133",employee[12]));
					zamestnanec.AppendChild(AddNode("AA0134",employee[13]));
					zamestnanec.AppendChild(AddNode("AA0135",employee[14]));
					zamestnanec.AppendChild(AddNode("AA0136",employee[15]));
					zamestnanec.AppendChild(AddNode("AA0137",employee[16]));
					zamestnanec.AppendChild(AddNode("AA0127",employee[17]));
					zamestnanec.AppendChild(AddNode("AA0128",employee[18]));
					zamestnanec.AppendChild(AddNode("AA0129",employee[19]));
					zamestnanec.AppendChild(AddNode("AA0138",employee[20]));
					zamestnanec.AppendChild(AddNode("AA0139",employee[21]));
					zamestnanec.AppendChild(AddNode("AA0140",employee[22]));
					zamestnanec.AppendChild(AddNode("AA0141",employee[23]));
					zamestnanec.AppendChild(AddNode("AA0142",employee[24]));
					zamestnanec.AppendChild(AddNode("AA0143",employee[25]));
					zamestnanec.AppendChild(AddNode("AA0144",employee[26]));
					zamestnanec.AppendChild(AddNode("AA0145",employee[27]));
					zamestnanec.AppendChild(AddNode("AA0146",employee[28]));
					zamestnanec.AppendChild(AddNode("AA0147",employee[29]));
					zamestnanec.AppendChild(AddNode("AA0148",employee[30]));
					zamestnanec.AppendChild(AddNode("AA0160",employee[31]));
					zamestnanec.AppendChild(AddNode("AA0162",employee[32]));
					zamestnanec.AppendChild(AddNode("AA0150",employee[33]));
					zamestnanec.AppendChild(AddNode("AA0239",employee[34]));
					zamestnanec.AppendChild(AddNode("AA0240",employee[35]));
					zamestnanec.AppendChild(AddNode("AA0151",employee[36]));
					zamestnanec.AppendChild(AddNode("AA0152",employee[37]));
					zamestnanec.AppendChild(AddNode("AA0153",employee[38]));
					zamestnanec.AppendChild(AddNode("AA0154",employee[39]));
					zamestnanec.AppendChild(AddNode("AA0155",employee[40]));
					zamestnanec.AppendChild(AddNode("AA0156",employee[41]));
					zamestnanec.AppendChild(AddNode("AA0157",employee[42]));
					zamestnanec.AppendChild(AddNode("AA0163",employee[43]));
					zamestnanec.AppendChild(AddNode("AA0161",employee[44]));
					zamestnanec.AppendChild(AddNode("AA0237",employee[45]));
					zamestnanec.AppendChild(AddNode("AA0238",employee[46]));
					zamestnanec.AppendChild(AddNode("AA0158",employee[47]));
					zamestnanec.AppendChild(AddNode("AA0159",employee[48]));
					zamestnanec.AppendChild(AddNode("AA0165",employee[49]));
					zamestnanec.AppendChild(AddNode("AA0166",employee[50]));
					zamestnanec.AppendChild(AddNode("AA0167",employee[51]));
					zamestnanec.AppendChild(AddNode("AA0168",employee[52]));
					zamestnanec.AppendChild(AddNode("AA0091",employee[53]));
					zamestnanec.AppendChild(AddNode("AA0210",employee[54]));
					zamestnanec.AppendChild(AddNode("AA0218",employee[55]));
					zamestnanec.AppendChild(AddNode("AA0219",employee[56]));
					zamestnanec.AppendChild(AddNode("AA0690",employee[57]));

					// Employees are appended in file order after the employer fields already added
					// to this node.
					Node.AppendChild(zamestnanec);
				}
				else
				{
					break;
				}
			}
		}
	}
}
