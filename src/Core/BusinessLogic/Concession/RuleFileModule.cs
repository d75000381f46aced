/*
 * Fills a module's rules from a text file in the application base directory, with one rule per
 * line. The two concrete modules differ only in file name and key converter. Because loading runs
 * inside the Module constructor, a missing file or a malformed line makes constructing the module
 * throw.
 */
using System;
using System.IO;

namespace Core.BusinessLogic.Concession
{
    public abstract class RuleFileModule : Module
    {
        public abstract string RuleFileName {
            get;
        }

        /// <summary>
        /// The rule file is read from the application base directory.
        /// </summary>
        protected override void LoadRule()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            LoadRuleFromFile(Path.Combine(basePath, RuleFileName));
        }

        protected virtual void LoadRuleFromFile(string filePath)
        {
            var result = Rules;
            // The dictionary is emptied first so that a load rebuilds it from the file alone.
            result.Clear();
            
            using (FileStream filestream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new StreamReader(filestream))
                {
                    string line = null;

                    // Every line is handed to the Rule parser, so a blank line or one without
                    // exactly one '=' throws ArgumentException and stops the load.
                    while ((line = reader.ReadLine()) != null) {
                        var rule = new Rule(line);

                        // When two lines share a key, the later line replaces the earlier one.
                        if (result.ContainsKey(rule.Key)) {
                            result[rule.Key] = rule;
                        } else {
                            result.Add(rule.Key, rule);
                        }
                    }
                }
            }
        }
    }

    internal class FutureModule : RuleFileModule
    {
        public override string RuleFileName {
            get; 
        } = "RuleTwf.txt";

        public override RuleKeyConverter KeyConverter {
            get;
        } = RuleKeyConverter.TwFuture;
    }

    internal class StockModule : RuleFileModule
    {
        public override string RuleFileName {
            get; 
        } = "RuleTws.txt";

        public override RuleKeyConverter KeyConverter {
            get;
        } = RuleKeyConverter.TwStock;
    }
}
