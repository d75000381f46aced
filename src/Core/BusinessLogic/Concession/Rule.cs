/*
 * Holds a rule's key and an ordered list of price bands, built either from one text line or as the
 * single open band of Default. A price is moved by first finding the band that contains it. The
 * code then walks the list node by node: forward for positive moves and backward for negative
 * ones. Steps are used up in each band's unit until they run out.
 */
using System;
using System.Collections.Generic;

namespace Core.BusinessLogic.Concession
{
    public class Rule
	{
		public const double MIN_VALUE = double.MinValue;

		public const double MAX_VALUE = double.MaxValue;

		public static Rule Default = new Rule();

        public string Key {
            get; 
            private set;
        } = Guid.NewGuid().ToString();

        public LinkedList<Rank> Ranks {
            get;
        } = new LinkedList<Rank>();

		private Rule()
		{
			Ranks.AddLast(new Rank(MIN_VALUE, MAX_VALUE, 1));
		}

		internal Rule(string format) {
			Load(format);
		}

		public double GetVariablePrice(double price, int step, bool isPositive)
		{
			LinkedListNode<Rank> node = FindRankNode(price);
			if (isPositive)
			{
				return this.GetPositivePrice(node, price, step);
			}
			return this.GetReversePrice(node, price, step);
		}

        private void Load(string format)
        {
            // The expected format is KEY=under,top,unit;under,top,unit;... and every space is
            // removed first. Bands are appended in text order, and the walks assume that order
            // rises with price.
            format = format.Replace(" ", string.Empty);
            string[] arr = format.Split(new char[] { '=' });
            if (arr.Length != 2) {
                throw new ArgumentException("讓價設定格式錯誤: " + format);
            }
            this.Key = arr[0];

            string[] sectionArr = arr[1].Split(new char[] { ';' });
            foreach (var section in sectionArr) {
                string[] detailArr = section.Split(new char[] { ',' });

                if (detailArr.Length != 3) {
                    throw new ArgumentException("讓價格式設定錯誤: " + format);
                }

                double under = MIN_VALUE;
                double top = MAX_VALUE;
                double unit = 1;

                // 所有判斷式
                if (detailArr[0] != "*" && !double.TryParse(detailArr[0], out under)) {
                    throw new ArgumentException("讓價格式設定錯誤: " + format);
                }

                if (detailArr[1] != "*" && !double.TryParse(detailArr[1], out top)) {
                    throw new ArgumentException("讓價格式設定錯誤: " + format);
                }

                if (!double.TryParse(detailArr[2], out unit)) {
                    throw new ArgumentException("讓價格式設定錯誤: " + format);
                }

                Ranks.AddLast(new Rank(under, top, unit));
            }
        }

		/// <summary>
		/// Example with bands [*,10) unit 0.01 and [10,*) unit 0.05, price 9.98 and step 5: 10.03
		/// passes Top 10, so the price is clamped to 10 and 2 steps are used. The remaining 3 steps
		/// in the next band give 10.15.
		/// </summary>
		private double GetPositivePrice(LinkedListNode<Rank> node, double price, int step)
		{
			if (step == 0 || node == null)
			{
				// Once a move ends inside a band, the recursion reaches step 0 and returns the
				// price unchanged. If the walk runs off the list, the remaining steps are added as
				// plain units of 1.
				return price + step;
			}

			var range = node.Value;
			var nextPrice = price + step * range.UnitPrice;
			var nextStep = step;
			if (nextPrice > range.Top)
			{
				nextPrice = range.Top;
				// Rounding to 8 places before Ceiling absorbs float noise, such as 0.02/0.01
				// giving slightly over 2, which would otherwise count 3 steps. A partial step to
				// reach the bound counts as a full one.
				nextStep = (int)Math.Ceiling(Math.Round((range.Top - price) / range.UnitPrice, 8));
			}

			return this.GetPositivePrice(node.Next, nextPrice, step - nextStep);
		}

		/// <summary>
		/// Mirror of the positive walk. For example, with 10.02 in band [10,50) unit 0.05 and step
		/// 5: 9.77 is below Under, so the price is clamped to 10 and ceil(0.4)=1 step is used. The
		/// previous band then moves 4 units of 0.01 to 9.96.
		/// </summary>
		private double GetReversePrice(LinkedListNode<Rank> node, double price, int step)
		{
			if (step == 0 || node == null)
			{
				return price - step;
			}

			Rank rank = node.Value;
			double nextPrice = price - step * rank.UnitPrice;
			int nextStep = step;
			if (nextPrice < rank.Under)
			{
				nextPrice = rank.Under;
				nextStep = (int)Math.Ceiling(Math.Round((price - rank.Under) / rank.UnitPrice, 8));
			}
			return this.GetReversePrice(node.Previous, nextPrice, step - nextStep);
		}

		/// <summary>
		/// Returns the first band in list order whose range holds the price. It returns null when
		/// none does, and the walks then treat every step as a unit of 1.
		/// </summary>
		private LinkedListNode<Rank> FindRankNode(double price) {
			for (var current = Ranks.First; current != null; current = current.Next) {
				if (current.Value.InRange(price)) {
					return current;
				}
			}

			return null;
		}
	}

}
