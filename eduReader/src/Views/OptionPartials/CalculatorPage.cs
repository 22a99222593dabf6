/*
 * Lays out a keypad under a display label and routes every key through one Press handler. Press
 * keeps three fields in step: the left operand, the operator waiting for its right operand, and
 * whether the next digit starts a new number. The display text itself is the current operand,
 * parsed back with invariant culture whenever an operator or equals needs it. Evaluate applies the
 * pending operator once and then clears it, so pressing equals again changes nothing.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace eduReader.Views.OptionPartials
{
    /// <summary>
    /// A basic calculator: digits, point, + − × ÷, equals and clear. Operations are worked left to
    /// right as they are entered, so 2 + 3 × 4 = gives 20. Dividing by zero or overflowing shows
    /// Error until the next entry.
    /// </summary>
    public class CalculatorPage : ContentPage
    {
        Label lblDisplay;

        decimal Accumulator;
        string PendingOperator;
        /// <summary>
        /// True right after an operator, equals or clear, so the next digit replaces the display
        /// instead of appending to it.
        /// </summary>
        bool StartNewNumber = true;

        public CalculatorPage()
        {
            Title = "Calculator";

            lblDisplay = new Label { Text = "0", FontSize = 40, HorizontalTextAlignment = TextAlignment.End, Margin = new Thickness(10) };

            var grid = new Grid { Padding = new Thickness(10), RowSpacing = 5, ColumnSpacing = 5 };
            // The display spans all four columns of row 0. Key i goes to column i % 4 and row i /
            // 4 + 1, so ÷ (index 3) sits in column 3 of row 1 and C (index 12) in column 0 of row
            // 4. Equals spans row 5.
            grid.Children.Add(lblDisplay, 0, 4, 0, 1);

            string[] keys = { "7", "8", "9", "÷", "4", "5", "6", "×", "1", "2", "3", "−", "C", "0", ".", "+" };
            for (int i = 0; i < keys.Length; i++)
            {
                grid.Children.Add(KeyButton(keys[i]), i % 4, i / 4 + 1);
            }
            grid.Children.Add(KeyButton("="), 0, 4, 5, 6);

            Content = grid;
        }

        Button KeyButton(string key)
        {
            return new Button { Text = key, FontSize = 24, Command = new Command<string>(Press), CommandParameter = key };
        }

        void Press(string key)
        {
            switch (key)
            {
                case "C":
                    lblDisplay.Text = "0";
                    Accumulator = 0;
                    PendingOperator = null;
                    StartNewNumber = true;
                    break;
                case "=":
                    Evaluate();
                    break;
                case "+":
                case "−":
                case "×":
                case "÷":
                    // With an operator pending and a new number typed, the earlier operation is
                    // worked first: 2 + 3 × shows 5, then multiplies it. Two operators in a row
                    // only swap the pending operator.
                    if (PendingOperator != null && !StartNewNumber)
                    {
                        Evaluate();
                    }
                    // The shown value becomes the left operand; when chaining, it is the result
                    // Evaluate has just displayed.
                    Accumulator = DisplayValue();
                    PendingOperator = key;
                    StartNewNumber = true;
                    break;
                case ".":
                    // A point that starts a number shows "0.", and a second point in the same
                    // number is ignored.
                    if (StartNewNumber)
                    {
                        lblDisplay.Text = "0.";
                        StartNewNumber = false;
                    }
                    else if (!lblDisplay.Text.Contains("."))
                    {
                        lblDisplay.Text += ".";
                    }
                    break;
                default:
                    // A lone 0 is replaced rather than extended, so 0 then 5 shows 5, not 05.
                    lblDisplay.Text = StartNewNumber || lblDisplay.Text == "0" ? key : lblDisplay.Text + key;
                    StartNewNumber = false;
                    break;
            }
        }

        void Evaluate()
        {
            if (PendingOperator == null)
            {
                return;
            }

            try
            {
                decimal Operand = DisplayValue();
                decimal Result;
                switch (PendingOperator)
                {
                    case "+": Result = Accumulator + Operand; break;
                    case "−": Result = Accumulator - Operand; break;
                    case "×": Result = Accumulator * Operand; break;
                    // ÷ falls to the default case. Decimal division by zero and decimal overflow
                    // both throw ArithmeticException subtypes, so both end in Error.
                    default: Result = Accumulator / Operand; break;
                }
                // Shows up to ten decimals with trailing zeros dropped, always using a point so
                // DisplayValue can parse it back. For example, 10 ÷ 4 shows 2.5.
                lblDisplay.Text = Result.ToString("0.##########", CultureInfo.InvariantCulture);
            }
            catch (ArithmeticException)
            {
                lblDisplay.Text = "Error";
            }

            // Cleared even after an error, so the next digit starts a fresh number.
            PendingOperator = null;
            StartNewNumber = true;
        }

        decimal DisplayValue()
        {
            decimal Value;
            // A failed parse leaves Value at 0, so a display reading Error counts as 0 in the next
            // operation.
            decimal.TryParse(lblDisplay.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out Value);
            return Value;
        }
    }

    /// <summary>
    /// The calculator opened on iOS; the same page.
    /// </summary>
    public class CalculatorPage_iOS : CalculatorPage
    {
    }
}
