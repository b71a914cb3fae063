/*
 * Edits a message-text filter: include and exclude patterns, case sensitivity, a regex switch and
 * include/exclude flags, all held in one FilterData that the form's controls bind to two-way. The
 * pattern text boxes write to FilterData only when they lose focus. Each box first passes its text
 * through a ValidateRegex rule. While UseRegex is on, that rule checks the text as an ANSI or
 * Unicode pattern and turns a RegexException into a binding validation error. Toggling the regex
 * check box re-runs both pattern bindings through rules on its own binding, so turning regex on
 * flags a pattern already typed. HasValidationErrors lets the owner check both pattern boxes
 * before using the filter.
 */
using Rendario.Infra.LogReader;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Rendario.Infra.LogViewer.Controls
{
    public partial class MessageTextFilterControl : UserControl
    {
        private FilterData wrapper;
        /// <summary>
        /// Kept as fields so that IsAnsiPattern can switch both rules after construction.
        /// </summary>
        private ValidateRegex validateRegex;
        private ValidateRegex validateExcludeRegex;
        /// <summary>
        /// Expressions of the two pattern bindings: HasValidationErrors reads their HasError, and
        /// the UseRegex rules call UpdateSource on them.
        /// </summary>
        private BindingExpressionBase patternBindingExpression;
        private BindingExpressionBase patternExcludeBindingExpression;

        public MessageTextFilterControl()
        {
            this.InitializeComponent();

            // Must exist before SetupBinding runs, because every binding uses it as Source and
            // both regex rules read UseRegex and CaseSensitive from it.
            this.wrapper = new FilterData();
            this.SetupBinding();
        }

        /// <summary>
        /// Rule for a pattern text box that passes everything while regex is off. Otherwise it
        /// hands the text to RegexValidator, reading the ANSI/Unicode choice and the case setting
        /// at the moment of validation, so later changes to either apply on the next run.
        /// </summary>
        private sealed class ValidateRegex : ValidationRule
        {
            private FilterData filter;
            private bool isAnsiPattern;

            public ValidateRegex(FilterData filter, bool isAnsiPattern = false)
            {
                this.filter = filter;
                this.isAnsiPattern = isAnsiPattern;
            }

            public bool IsAnsiPattern
            {
                set { this.isAnsiPattern = value; }
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // Text box values arrive as strings; any other value becomes null here.
                string strValue = value as string;

                if (this.filter.UseRegex)
                {
                    try
                    {
                        if (this.isAnsiPattern)
                        {
                            RegexValidator.ValidateAnsiPattern(strValue, this.filter.CaseSensitive);
                        }
                        else
                        {
                            RegexValidator.ValidateUnicodePattern(strValue, this.filter.CaseSensitive);
                        }
                    }
                    catch (RegexException error)
                    {
                        string errorMessage = "Invalid regular expression.";

                        // With error code 0 the exception message is shown alone; any other code
                        // prefixes the position, e.g. Position 3 yields "Invalid regular
                        // expression pattern at position 3." followed by the message on a new
                        // line.
                        if (error.ErrorCode == 0)
                        {
                            errorMessage = error.Message;
                        }
                        else
                        {
                            errorMessage = string.Format("Invalid regular expression pattern at position {0}.\n{1}", error.Position, error.Message);
                        }

                        return new ValidationResult(false, errorMessage);
                    }
                }

                return ValidationResult.ValidResult;
            }
        }

        /// <summary>
        /// Rule that never fails. It runs while the UseRegex check box commits and pushes the
        /// current text of one pattern box back through that box's own binding, so ValidateRegex
        /// re-checks the text against the new UseRegex value.
        /// </summary>
        private sealed class ValidateUseRegex : ValidationRule
        {
            private BindingExpressionBase patternBindingExpression;

            public ValidateUseRegex(BindingExpressionBase patternBindingExpression)
            {
                this.patternBindingExpression = patternBindingExpression;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // A text that passes is written to FilterData; a failing one leaves the source
                // unchanged and marks the pattern box with an error. Turning regex off makes
                // ValidateRegex pass, which clears that error.
                this.patternBindingExpression.UpdateSource();

                return ValidationResult.ValidResult;
            }
        }

        private void SetupBinding()
        {
            // These three need no validation, so they get plain two-way bindings to the named
            // FilterData properties.
            var controlAndProperties = new UIBindingData[] {
                new UIBindingData(this.includeTb, CheckBox.IsCheckedProperty, "IsIncludeFilter"),
                new UIBindingData(this.excludeTb, CheckBox.IsCheckedProperty, "IsExcludeFilter"),
                new UIBindingData(this.cbIsCaseSensitive, CheckBox.IsCheckedProperty, "CaseSensitive"),
            };

            foreach (var controlAndProperty in controlAndProperties)
            {
                Binding binding = new Binding(controlAndProperty.Path);
                binding.Mode = BindingMode.TwoWay;
                binding.Source = this.wrapper;

                controlAndProperty.Target.SetBinding(controlAndProperty.Property, binding);
            }

            // Pattern

            // No need to update source here, handled by ValidateUseRegex

            Binding patternBindingObject = new Binding("Pattern");

            patternBindingObject.Mode = BindingMode.TwoWay;
            patternBindingObject.Source = this.wrapper;
            // Committing only on lost focus means a half-typed pattern is neither validated nor
            // stored while the user types.
            patternBindingObject.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            this.validateRegex = new ValidateRegex(this.wrapper);
            // RawProposedValue runs the rule on the text before conversion or any write, so a
            // failing pattern never reaches Pattern. ValidatesOnTargetUpdated also checks text
            // pushed from FilterData into the box, such as after Clear.
            this.validateRegex.ValidationStep = ValidationStep.RawProposedValue;
            this.validateRegex.ValidatesOnTargetUpdated = true;

            patternBindingObject.ValidationRules.Add(this.validateRegex);
            patternBindingObject.NotifyOnValidationError = true;

            // The returned expression has to be stored before the UseRegex rules below are built,
            // because they capture it.
            this.patternBindingExpression = this.tbPattern.SetBinding(TextBox.TextProperty, patternBindingObject);

            // Pattern exclude

            // No need to update source here, handled by ValidateUseRegex

            Binding patternExcludeBindingObject = new Binding("PatternExclude");

            patternExcludeBindingObject.Mode = BindingMode.TwoWay;
            patternExcludeBindingObject.Source = this.wrapper;
            patternExcludeBindingObject.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            // Separate rule instance for the exclude box; IsAnsiPattern switches it together with
            // the include rule.
            this.validateExcludeRegex = new ValidateRegex(this.wrapper);
            this.validateExcludeRegex.ValidationStep = ValidationStep.RawProposedValue;
            this.validateExcludeRegex.ValidatesOnTargetUpdated = true;

            patternExcludeBindingObject.ValidationRules.Add(this.validateExcludeRegex);
            patternExcludeBindingObject.NotifyOnValidationError = true;

            this.patternExcludeBindingExpression = this.excludePatternTb.SetBinding(TextBox.TextProperty, patternExcludeBindingObject);

            // UseRegex

            Binding useRegexBindingObject = new Binding("UseRegex");
            useRegexBindingObject.Mode = BindingMode.TwoWay;
            useRegexBindingObject.Source = this.wrapper;
            // PropertyChanged makes each click on the check box commit at once, without waiting
            // for focus to move.
            useRegexBindingObject.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            ValidateUseRegex patternBindingExpressionRule = new ValidateUseRegex(this.patternBindingExpression);
            // CommittedValue runs after UseRegex has been written to FilterData, so the pattern
            // re-validation sees the new setting rather than the old one.
            patternBindingExpressionRule.ValidationStep = ValidationStep.CommittedValue;
            patternBindingExpressionRule.ValidatesOnTargetUpdated = true;

            ValidateUseRegex patternExcludeBindingExpressionRule = new ValidateUseRegex(this.patternExcludeBindingExpression);
            patternExcludeBindingExpressionRule.ValidationStep = ValidationStep.CommittedValue;
            patternExcludeBindingExpressionRule.ValidatesOnTargetUpdated = true;

            // Both rules always pass, so the check box itself never shows an error; their only
            // effect is re-validating the two pattern boxes.
            useRegexBindingObject.ValidationRules.Add(patternBindingExpressionRule);
            useRegexBindingObject.ValidationRules.Add(patternExcludeBindingExpressionRule);
            useRegexBindingObject.NotifyOnValidationError = true;

            this.cbUseRegex.SetBinding(CheckBox.IsCheckedProperty, useRegexBindingObject);
        }

        #region FilterData

        /// <summary>
        /// Filter state for message text. Each setter stores the value and raises PropertyChanged
        /// only when it actually changes, so repeated assignments do not refresh bindings. The
        /// event args are cached in static fields and reused for every notification.
        /// </summary>
        public class FilterData : FilterDataBase
        {
            string pattern;
            string patternExclude;
            bool caseSensitive;
            bool useRegex;

            public FilterData()
            {
                this.pattern = string.Empty;
                this.patternExclude = string.Empty;
                this.caseSensitive = false;
                this.useRegex = false;
            }

            public void Clear()
            {
                // Resets through the properties rather than the fields, so bound controls get
                // change notifications and update.
                this.Pattern = string.Empty;
                this.PatternExclude = string.Empty;
                this.CaseSensitive = false;
                this.UseRegex = false;
            }

            public string Pattern
            {
                get { return this.pattern; }
                set
                {
                    if (this.pattern != value)
                    {
                        this.pattern = value;

                        NotifyPropertyChanged(patternEventArg);
                    }
                }
            }

            public string PatternExclude
            {
                get { return this.patternExclude; }
                set
                {
                    if (this.patternExclude != value)
                    {
                        this.patternExclude = value;

                        NotifyPropertyChanged(patternExcludeEventArg);
                    }
                }
            }

            public bool CaseSensitive
            {
                get { return this.caseSensitive; }
                set
                {
                    if (this.caseSensitive != value)
                    {
                        this.caseSensitive = value;

                        NotifyPropertyChanged(caseSensitiveEventArg);
                    }
                }
            }

            public bool UseRegex
            {
                get { return this.useRegex; }
                set
                {
                    if (this.useRegex != value)
                    {
                        this.useRegex = value;

                        NotifyPropertyChanged(useRegexEventArg);
                    }
                }
            }

            private static readonly PropertyChangedEventArgs patternEventArg = new PropertyChangedEventArgs(nameof(Pattern));
            private static readonly PropertyChangedEventArgs patternExcludeEventArg = new PropertyChangedEventArgs(nameof(PatternExclude));
            private static readonly PropertyChangedEventArgs caseSensitiveEventArg = new PropertyChangedEventArgs(nameof(CaseSensitive));
            private static readonly PropertyChangedEventArgs useRegexEventArg = new PropertyChangedEventArgs(nameof(UseRegex));
        }

        #endregion FilterData


        #region Properties

        public FilterData Filter => this.wrapper;

        /// <summary>
        /// Write-only. It applies to both pattern rules but does not re-run them, so the new mode
        /// is used on the next validation.
        /// </summary>
        public bool IsAnsiPattern
        {
            set
            {
                this.validateRegex.IsAnsiPattern = value;
                this.validateExcludeRegex.IsAnsiPattern = value;
            }
        }

        /// <summary>
        /// True when either pattern box holds text rejected by ValidateRegex. Such text was never
        /// written to FilterData, so the owner can use this to avoid applying a filter that differs
        /// from what is displayed.
        /// </summary>
        public bool HasValidationErrors
        {
            get
            {
                bool hasError = false;

                if (patternBindingExpression != null && patternBindingExpression.HasError)
                {
                    hasError = true;
                }

                if (patternExcludeBindingExpression != null && patternExcludeBindingExpression.HasError)
                {
                    hasError = true;
                }

                return hasError;
            }
        }

        #endregion Properties

        /// <summary>
        /// Focus leaving this box later is what commits its text, through the LostFocus trigger.
        /// </summary>
        public void FocusPattern()
        {
            this.tbPattern.Focus();
        }
    }
}
