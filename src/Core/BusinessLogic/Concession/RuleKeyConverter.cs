/*
 * Maps a symbol to the key its rule is stored under. The future and default converters return the
 * symbol unchanged. The stock converter tests the symbol's length and character classes against an
 * ordered series of patterns, and the first pattern that matches decides the key. One shared
 * instance of each of the two exchange converters is exposed statically.
 */
using System;

namespace Core.BusinessLogic.Concession
{
    public abstract class RuleKeyConverter
    {
		public static RuleKeyConverter TwFuture {
			get;
		} = new TwFutureRuleKeyConverter();

		public static RuleKeyConverter TwStock {
			get;
		} = new TwStockRuleKeyConverter();

		public abstract string Convert(string origin);
    }

	public class DefaultRuleKeyConverter : RuleKeyConverter
	{
		public override string Convert(string origin)
		{
			return origin;
		}
	}


	public class TwFutureRuleKeyConverter : RuleKeyConverter
	{
		public override string Convert(string origin)
		{
			return origin;
		}
	}

	public class TwStockRuleKeyConverter : RuleKeyConverter
	{
		public override string Convert(string origin)
		{
#region 股票契約

			// The tests run strictly top to bottom and return on the first match, so their order
			// is part of the mapping. Moving a broad test above a narrow one changes which key a
			// symbol gets. A null symbol throws on the first Length check.
			if (origin.Length == 6 && origin[0] == '0' && origin[1] == '0' && origin[2] >= '0' && origin[2] <= '3' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R4";
			}
			// The three tests here together cover "00" followed by digits: six characters whose
			// third is 0-3, five or six characters whose third is 4-9.
			if (origin.Length == 5 && origin[0] == '0' && origin[1] == '0' && origin[2] >= '4' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9')
			{
				return "R4";
			}
			if (origin.Length == 6 && origin[0] == '0' && origin[1] == '0' && origin[2] >= '4' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R4";
			}
			// A six-character "00" code whose last character is a letter maps to R4 only for the
			// letters listed here. Any other letter falls through to the later tests.
			if (origin.Length == 6 && origin[0] == '0' && origin[1] == '0' && origin[2] >= '4' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9')
			{
				if (origin[5] == 'K' || origin[5] == 'B' || origin[5] == 'C' || origin[5] == 'T' || origin[5] == 'L' || origin[5] == 'M' || origin[5] == 'R' || origin[5] == 'S' || origin[5] == 'U' || origin[5] == 'V' || origin[5] == 'A' || origin[5] == 'D')
				{
					return "R4";
				}
			}
			if (origin.Length == 6 && origin[0] == '0' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R4";
			}
			// A six-digit code starting with 0, with a second digit from 3 to 8, maps to R2. The
			// next test extends this to the listed trailing letters.
			if (origin.Length == 6 && origin[0] == '0' && origin[1] >= '3' && origin[1] <= '8' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R2";
			}
			if (origin.Length == 6 && origin[0] == '0' && origin[1] >= '3' && origin[1] <= '8' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9')
			{
				if (origin[5] == 'P' || origin[5] == 'U' || origin[5] == 'T' || origin[5] == 'F' || origin[5] == 'Q' || origin[5] == 'C' || origin[5] == 'B' || origin[5] == 'X' || origin[5] == 'Y')
				{
					return "R2";
				}
			}
			// Four digits with a leading non-zero digit map to R1, for example "2330".
			if (origin.Length == 4 && origin[0] >= '1' && origin[0] <= '9' && origin[1] >= '0' && origin[1] <= '9' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[0] == '9' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[0] == '9' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] == 'C' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R1";
			}
			// Order example: "9112GD" matches here and returns R1. The later general test for
			// position 4 'G' with D-L would give R3, but it is only reached by symbols that do not
			// start with "91".
			if (origin.Length == 6 && origin[0] == '9' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] == 'G' && origin[5] >= 'D' && origin[5] <= 'L')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[0] == '9' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] == 'F' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[0] == '9' && origin[1] == '1' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] == 'G' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R1";
			}
			// From here on, most tests look only at the tail characters, so any prefix that did
			// not match earlier is classified by its last one or two characters.
			if (origin.Length == 5 && origin[4] >= 'A' && origin[4] <= 'Y')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[4] == 'G' && origin[5] >= 'A' && origin[5] <= 'C')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[4] == 'G' && origin[5] >= 'D' && origin[5] <= 'L')
			{
				return "R3";
			}
			if (origin.Length == 6 && origin[4] == 'G' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R3";
			}
			if (origin.Length == 6 && origin[4] == 'F' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R3";
			}
			if (origin.Length == 5 && origin[4] >= 'L' && origin[4] <= 'W')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[4] == 'Z' && origin[5] >= '0' && origin[5] <= '9')
			{
				return "R1";
			}
			if (origin.Length == 6 && origin[4] == '0' && origin[5] >= '1' && origin[5] <= '9')
			{
				return "R3";
			}
			// Six characters, where the first is A, C or D and the remaining five are digits, map
			// to R7.
			if (origin.Length == 6)
			{
				if (origin[0] == 'A' || origin[0] == 'C' || origin[0] == 'D')
				{
					if (origin[1] >= '0' && origin[1] <= '9' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9')
					{
						return "R7";
					}
				}
			}
			// Any six-character symbol starting with F maps to R6, whatever follows, unless an
			// earlier test already matched it.
			if (origin.Length == 6 && origin[0] == 'F')
			{
				return "R6";
			}
			// Five characters ending in 1-9, or six ending in a digit pair whose first digit is
			// 1-9, map to R3.
			if ((origin.Length == 6 && origin[4] >= '1' && origin[4] <= '9' && origin[5] >= '0' && origin[5] <= '9') || (origin.Length == 5 && origin[4] >= '1' && origin[4] <= '9'))
			{
				return "R3";
			}
			if (origin.Length == 6 && origin[0] == '0' && origin[1] == '2' && origin[2] >= '0' && origin[2] <= '9' && origin[3] >= '0' && origin[3] <= '9' && origin[4] >= '0' && origin[4] <= '9')
			{
				if (origin[5] >= '0' && origin[5] <= '9' || origin[5] == 'B' || origin[5] == 'L' || origin[5] == 'R' || origin[5] == 'S')
				{
					return "R4";
				}
			}

#endregion
			// When no pattern matches, an empty string is returned, and Module.TryGetRule looks it
			// up like any other key.
			return "";
		}
	}

}
