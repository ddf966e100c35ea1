/*
 * Checks the validation rules one by one, then the fields that run them: a collection field that
 * checks both its list and a candidate item, and a field whose value change can be vetoed by a
 * handler.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Validation;
using Xunit;

namespace FenmetorBribeTec.Tests.Common
{
    public class ValidationRuleTests
    {
        [Fact]
        public void CompareToRuleAppliesItsOperationAndLetsAMissingValuePass()
        {
            var minimum = new CompareToValidationRule<DateTime?> { Operation = Operation.MoreOrEqualThan, ValueToCompare = new DateTime(2026, 1, 10) };
            var capacity = new CompareToValidationRule<int> { Operation = Operation.LessOrEqualThan, ValueToCompare = 4 };

            // The bound itself passes with MoreOrEqualThan: 10 Jan passes, 9 Jan fails.
            Assert.True(minimum.Validate(new DateTime(2026, 1, 10)));
            Assert.False(minimum.Validate(new DateTime(2026, 1, 9)));
            // A missing value is not compared and passes.
            Assert.True(minimum.Validate(null));
            Assert.True(capacity.Validate(4));
            Assert.False(capacity.Validate(5));
        }

        [Fact]
        public void BetweenRuleIncludesBothBoundsAndSkipsAMissingBound()
        {
            var rule = new BetweenValidationRule<TimeSpan?> { Min = TimeSpan.FromHours(8), Max = TimeSpan.FromHours(18) };
            // Only Min is set, so there is no upper bound: 1000 passes and only values below 1
            // fail.
            var openEnded = new BetweenValidationRule<double?> { Min = 1 };

            Assert.True(rule.Validate(TimeSpan.FromHours(8)));
            Assert.True(rule.Validate(TimeSpan.FromHours(18)));
            // 18.5 hours lies past the upper bound of 18.
            Assert.False(rule.Validate(TimeSpan.FromHours(18.5)));
            Assert.True(openEnded.Validate(1000));
            Assert.False(openEnded.Validate(0.5));
        }

        [Theory]
        [InlineData("anna.berg@example.com", true)]
        [InlineData("", true)]
        [InlineData("anna.berg@", false)]
        [InlineData("anna berg@example.com", false)]
        public void EmailRuleAcceptsOneAddressOrNothing(string text, bool valid)
        {
            Assert.Equal(valid, new EmailValidationRule<string>().Validate(text));
        }

        [Fact]
        public void DateAndNumberRulesCheckTheirFormat()
        {
            var lastDay = new LastDayOfTheMonthValidationRule<DateTime?>();
            var positive = new PositiveNumericValidationRule<string>();

            // 2028 is a leap year, so 29 Feb is the month's last day; in 2027 the last day is 28
            // Feb, so the 27th fails.
            Assert.True(lastDay.Validate(new DateTime(2028, 2, 29)));
            Assert.False(lastDay.Validate(new DateTime(2027, 2, 27)));
            Assert.True(positive.Validate("12345"));
            // Zero, a negative number and a text with a letter all fail.
            Assert.False(positive.Validate("0"));
            Assert.False(positive.Validate("-3"));
            Assert.False(positive.Validate("12a"));
        }

        [Fact]
        public void CollectionFieldRejectsADuplicateOrWrongLengthExtensionAndCountsItsItems()
        {
            var field = new BusinessRuleCollectionField<string> { Value = new List<string> { "1234" } };
            // The field holds one item, so a minimum of two fails on Validate.
            field.AddRule(new CollectionCountValidationRule<string> { MinCount = 2, ValidationMessage = "count" });
            field.AddDependencyObjectRule(new CollectionStringLengthValidationRule { MinLength = 3, MaxLength = 5, ValidationMessage = "length" });
            field.AddDependencyObjectRule(new CollectionDistinctValidationRule<string> { ValidationMessage = "duplicate" });

            Assert.False(field.Validate());
            Assert.Contains("count", field.Errors);
            // ValidateDependency checks a candidate item against the item rules: "1234" is already
            // in the list, and Errors then holds only the failed rule's message.
            Assert.False(field.ValidateDependency("1234"));
            Assert.Equal(new[] { "duplicate" }, field.Errors);
            // "12" has 2 characters, under the minimum of 3; the previous "duplicate" message is
            // gone.
            Assert.False(field.ValidateDependency("12"));
            Assert.Equal(new[] { "length" }, field.Errors);
            // "5678" has 4 characters and is not yet in the list, so it passes.
            Assert.True(field.ValidateDependency("5678"));
        }

        [Fact]
        public void BusinessRuleFieldKeepsItsValueWhenAChangeIsVetoedAndCollectsFailedRules()
        {
            var field = new BusinessRuleField<string> { Value = "first" };
            field.AddRule(new RequiredValidationRule<string> { ValidationMessage = "required" });
            // Only the value "vetoed" is stopped; any other change, null included, goes through.
            field.ValueChanging += (sender, args) => args.StopValueChanging = args.NewValue == "vetoed";

            field.Value = "vetoed";
            Assert.Equal("first", field.Value);

            // Null is not vetoed, so it is kept and the required rule then fails.
            field.Value = null;
            Assert.False(field.Validate());
            Assert.Equal(new[] { "required" }, field.Errors);
        }
    }
}
