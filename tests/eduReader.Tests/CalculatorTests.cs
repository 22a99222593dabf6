/*
 * Runs each listed key's button command in order on the in-process device and checks the single
 * label: digits join (1 2 makes twelve), operators apply left to right (2 + 3 × 4 gives 20) and C
 * clears everything entered before it.
 */
using System.Linq;
using eduReader.Views.OptionPartials;
using Xamarin.Forms;
using Xunit;

namespace eduReader.Tests
{
    [Collection("Device")]
    public class CalculatorTests
    {
        [Theory]
        [InlineData("0 . 1 + 0 . 2 =", "0.3")]
        [InlineData("2 + 3 × 4 =", "20")]
        [InlineData("9 − 1 2 =", "-3")]
        [InlineData("1 ÷ 3 =", "0.3333333333")]
        [InlineData("7 ÷ 0 =", "Error")]
        [InlineData("5 + 5 C 2 × 3 =", "6")]
        public void KeysGiveTheResult(string keys, string display)
        {
            TestDevice.Start();
            var grid = (Grid)new CalculatorPage().Content;
            // Keys are looked up by exact button text, so the case strings use the page's own ×, −
            // and ÷ symbols.
            var buttons = grid.Children.OfType<Button>().ToDictionary(b => b.Text);

            foreach (var key in keys.Split(' '))
                buttons[key].Command.Execute(buttons[key].CommandParameter);

            Assert.Equal(display, grid.Children.OfType<Label>().Single().Text);
        }
    }
}
