/*
 * Rewrites a stack-based assembly listing by replacing each PUSH that is followed by a matching
 * POP with a move. Lines are trimmed, and blank lines and ';' lines are dropped. Main walks intext
 * with the shared index i. ropt advances i past the lines it consumes and leaves replacement lines
 * in sst, which Main writes after any PUSH it kept.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace JGOptimizer
{
	class Program
	{
		/// <summary>
		/// Recurses through consecutive PUSH lines so that pops pair with pushes in stack order:
		/// PUSH A, PUSH B, POP X, POP Y yields MOV.D X,B then MOV.D Y,A.
		/// </summary>
		static bool ropt(String sa)
		{
			String s;

			// Sample 1. Should produce a MOV.D:
			// 	PUSH 0
			// 	POP  SI
			if(i+1 < intext.Length && intext[i+1].Length > 4)
				if(intext[i+1].Substring(0,4)=="PUSH")
			{
					++i;
					int d = i;
					// On failure the inner PUSH goes to the front of sst, ahead of any moves
					// already queued, which keeps the original line order.
					if(!ropt(intext[i].Substring(4)))
					{
						sst.Insert(0, intext[d]);
						return false;
					}
			}

			if(i+1 < intext.Length && intext[i+1].Length > 4)
			if(intext[i+1].Substring(0,3) == "POP")
			{
				// The eight hex digits after '$' are parsed, so an operand of $0000000A (10, below
				// 16) becomes a MOVI.
				if(sa.IndexOf('$')!=-1 && Convert.ToUInt32(sa.Substring(sa.IndexOf('$')+1,8),16) < 16)
				{
					s = "  MOVI " + intext[i+1].Substring(3).Trim()+"," + sa.Trim();
				}
				else
				{
					if(intext[i+1].Substring(3).Trim() == sa.Trim())
					{
						// A POP into the same operand that was pushed leaves no line and is
						// counted as a type II hit.
						++cnt2;
						s=String.Empty; //Don't write this case
					}
					else
						s = "  MOV.D " + intext[i+1].Substring(3).Trim() + "," + sa.Trim();
				}
				if(s!=String.Empty)
					sst.Add(s);
				++i;
				++cnt;
				return true;
			}
			
			return false;
		}
		
		public static String[] intext;
 		public static int cnt = 0,cnt2 = 0;
 		public static int i;
		public static List<String> sst = new List<String>();
		public static StreamWriter sw;
		

		static void Main(string[] args)
		{
			// Process the arguments;
			// the first argument is the input file,
			// the second is the output file.

			String inf,outf,g;
			List<String> sa;
			if(args.Length != 2)
			{
				Console.WriteLine(" Wrong number of parameters! \n"
						+" Usage: jgoptimizer input output\n"
						);
				return;
			}

			inf = args[0];
			sa = new List<String>();
			
			// open the file

			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			using (StreamReader sr = new StreamReader(inf,System.Text.Encoding.GetEncoding(1253)))
			{
			    while ((g = sr.ReadLine()) != null)
			    {
			    	g = g.Trim();
			    	if (g.Length>0 && g[0] != ';')
			    	{
						sa.Add(g);
					}
			    }
			    sr.Close();
			}

			intext = sa.ToArray(); //Make a fast array
			outf = args[1];
			
			// Optimize and write to a new file.

			using (
				sw = new StreamWriter(outf, false,System.Text.Encoding.GetEncoding(1253))
				)
			{
				for(i=0;i<intext.Length-1;++i)
				{
					if(intext[i].Length > 5)
					{
						// Type I rule: PUSH X \n POP Y => MOV Y,X
						
						if(intext[i].Substring(0,4)=="PUSH")
						{
							int d = i;
							if(!ropt(intext[i].Substring(4)))
								sw.WriteLine(intext[d]);
							foreach (String a in sst)
							{
							 	sw.WriteLine(a);
							}
							sst.Clear();
						}
						else sw.WriteLine(intext[i]);
					}
					else
					{
						sw.WriteLine(intext[i]);
					}
				}
				
				// Skipped when ropt already consumed the last line as a POP, which leaves i at
				// intext.Length.
				if(i < intext.Length)
					sw.WriteLine(intext[intext.Length-1]);
			}
			
			Console.WriteLine("Done, " + cnt.ToString() + " type I Hits, " + cnt2.ToString() + " type II Hits");
		}
	}
}
