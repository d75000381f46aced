/*
 * Base for a keyed set of price rules. Each subclass fills Rules once, from the constructor.
 * Lookups first pass the symbol through the subclass's KeyConverter, so many symbols can share one
 * rule key.
 */
using System;
using System.Collections.Generic;

namespace Core.BusinessLogic.Concession
{
	public abstract class Module
	{
		internal Dictionary<string, Rule> Rules {
			get; private set;
		} = new Dictionary<string, Rule>();

        public static Module Future {
            get; private set;
        } = new FutureModule();

        public static Module Stock {
            get; private set;
        } = new StockModule();

		public abstract RuleKeyConverter KeyConverter {
			get;
		}

		public Module()
		{
			// The abstract LoadRule is called from the base constructor. Subclass property
			// initializers have already run at this point, which lets overrides read values such
			// as RuleFileName.
			LoadRule();
		}

		protected abstract void LoadRule();

		public bool TryGetRule(string key, out Rule rule) {
			rule = null;

			key = KeyConverter.Convert(key);
			return Rules.TryGetValue(key, out rule);
		}
	}

		
}
