/*
 * Checks the text and unit helpers and the built-in names: how LineParser splits a typed line into
 * text, quantity and unit, how NumberText reads numbers with local separators, how Units converts
 * within a dimension, and how DefaultNames shows built-in names in the UI language but stores them
 * neutral.
 */
using System.Globalization;
using Quaremex.Domain;
using Quaremex.Domain.Text;
using Xunit;

namespace Quaremex.Tests;

public sealed class DomainTests
{
    /// <summary>
    /// A trailing number, with an optional x, ×, dash or unit, becomes the quantity, and units are
    /// normalised (kg to кг, pcs to шт); a number inside or before the text stays part of it with
    /// quantity 1.
    /// </summary>
    [Theory]
    [InlineData("Bolt M8 x 4", "Bolt M8", 4, null)]
    [InlineData("Bolt M8 - ×4 шт.", "Bolt M8", 4, null)]
    [InlineData("Wire 2.5 м", "Wire", 2.5, "м")]
    [InlineData("Sheet 3,5 kg", "Sheet", 3.5, "кг")]
    [InlineData("Body 8 rev", "Body 8 rev", 1, null)]
    [InlineData("8 Body", "8 Body", 1, null)]
    [InlineData("Bolt M8\t4\tpcs", "Bolt M8", 4, "шт")]
    [InlineData("Gasket;m", "Gasket", 1, "м")]
    [InlineData("   ", "", 1, null)]
    public void LineParserReadsTheWaysAListIsTyped(string line, string text, double quantity, string? unit)
        => Assert.Equal(new ParsedLine(text, (decimal)quantity, unit), LineParser.Parse(line));

    /// <summary>
    /// Spaces, no-break spaces and narrow no-break spaces all group thousands, comma or dot marks
    /// decimals, and any trailing text gives null.
    /// </summary>
    [Theory]
    [InlineData("1 234,5", 1234.5)]
    [InlineData("1\u00A0234,5", 1234.5)]
    [InlineData("1\u202F234.5", 1234.5)]
    [InlineData(" -3,25 ", -3.25)]
    [InlineData("12 шт", null)]
    [InlineData("", null)]
    public void NumberTextReadsTypedNumbers(string text, double? expected)
        => Assert.Equal((decimal?)expected, NumberText.ParseOrNull(text));

    /// <summary>
    /// Traced: 2500 г is 2.5 kg, 1.5 m³ is 1500 л; unit spellings such as мм. or кв.м are accepted.
    /// </summary>
    [Theory]
    [InlineData(2500, "г", "kg", 2.5)]
    [InlineData(1.5, "m³", "л", 1500)]
    [InlineData(2.5, "см", "мм.", 25)]
    [InlineData(3, "кв.м", "м2", 3)]
    public void UnitsConvertWithinADimension(double value, string from, string to, double expected)
        => Assert.Equal((decimal)expected, Units.Convert((decimal)value, from, to));

    [Theory]
    [InlineData("м", "ч")]
    [InlineData("furlong", "м")]
    public void UnitsRefuseWhatCannotBeConverted(string from, string to)
    {
        Assert.False(Units.AreCompatible(from, to));
        var error = Assert.Throws<UnitConversionException>(() => Units.Convert(1m, from, to));
        Assert.Contains(from, error.Message);
    }

    [Fact]
    public void BuiltInNamesAreShownInTheUiLanguageAndStoredNeutral()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // CurrentUICulture is process-wide for this thread, so it is restored in finally to
            // keep other tests in their own language.
            CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
            var project = SampleProject.Create();

            Assert.Equal("Насос НД-40", project.Name);
            Assert.Equal("Сумма", project.FindColumn(ColumnDefinition.AmountKey)!.Name);
            Assert.Equal("Base", DefaultNames.Stored(project.ActiveScenario.Name, DefaultNames.BaseScenario));
            Assert.Equal("Amount", DefaultNames.Stored("Сумма", DefaultNames.OfColumn(ColumnDefinition.AmountKey)));
            Assert.Equal("Базовый", DefaultNames.Shown("Base", DefaultNames.BaseScenario));
            Assert.Equal("My scenario", DefaultNames.Stored("My scenario", DefaultNames.BaseScenario));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
