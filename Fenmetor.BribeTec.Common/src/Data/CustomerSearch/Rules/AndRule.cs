/*
 * Combines child filter rules into one expression that requires all of them. Rules A and B give
 * "(A and B)", and an AndRule can be nested as a child of another.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AndRule : IFilterRule
    {
        private IList<IFilterRule> _rules;

        public AndRule(params IFilterRule[] rules)
        {
            _rules = new List<IFilterRule>(rules);
        }

        /// <summary>
        /// This exposes the live list, so rules added through it also appear in ProcessRule's
        /// output.
        /// </summary>
        public IList<IFilterRule> Rules => _rules;

        public void AddRule(IFilterRule rule)
        {
            if (_rules == null)
            {
                _rules = new List<IFilterRule>();
            }
            _rules.Add(rule);
        }

        public string ProcessRule()
        {
            // With no rules the result is "()".
            return "(" + string.Join(" and ", _rules.Select(r => r.ProcessRule())) + ")";
        }
    }
}
