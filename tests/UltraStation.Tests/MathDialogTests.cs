/*
 * Tests MathOperationViewModel.Calculate directly and drives FormulaEditorViewModel as the dialog
 * service would: open it with parameters, set the formula, execute the close command with OK, and
 * collect what RequestClose reports.
 */
using Prism.Services.Dialogs;
using UltraStation.ViewModels;

namespace UltraStation.Tests
{
    public class MathDialogTests
    {
        [Theory]
        [InlineData("Add", new[] { 5f, 7f, 3f })]
        [InlineData("Sub", new[] { -3f, -3f, 3f })]
        [InlineData("Mul", new[] { 4f, 10f, 3f })]
        public void MathOperation_CombinesSectionWithSecondWave_RestOfSectionKept(string operation, float[] expected)
        {
            // The second wave is shorter, so only the first two points combine: Add gives 1+4 and
            // 2+5, Sub gives 1-4 and 2-5, and Mul gives 1*4 and 2*5, while the third point 3 stays
            // as it was.
            Assert.Equal(expected, MathOperationViewModel.Calculate(operation, new List<float> { 1, 2, 3 }, new List<float> { 4, 5 }));
        }

        private static (FormulaEditorViewModel, List<IDialogResult>) OpenFormulaEditor(string formula, double sampleRate = 2.0)
        {
            var vm = new FormulaEditorViewModel();
            var results = new List<IDialogResult>();
            // No window exists here, so each close request is only collected; an empty list means
            // the dialog stayed open.
            vm.RequestClose += results.Add;
            var param = new DialogParameters();
            param.Add("fileId", "page1");
            param.Add("absX", 4);
            param.Add("amplitude", 2.0);
            param.Add("offset", 0.0);
            param.Add("sampleRate", sampleRate);
            vm.OnDialogOpened(param);
            vm.Formula = formula;
            vm.CloseCommand.Execute("OK");
            return (vm, results);
        }

        [Fact]
        public void FormulaEditor_Ok_AnswersOnePointPerAbsXAtSampleTimes()
        {
            var (vm, results) = OpenFormulaEditor("2*x+1");
            var result = Assert.Single(results);
            Assert.Equal(ButtonResult.OK, result.Result);
            // With absX 4 and sample rate 2, x runs 0, 0.5, 1 and 1.5, so 2*x+1 gives 1 to 4;
            // amplitude and offset leave these values unchanged.
            Assert.Equal(new List<float> { 1, 2, 3, 4 }, result.Parameters.GetValue<List<float>>("waveData"));
            Assert.Equal("page1", result.Parameters.GetValue<string>("fileId"));
            Assert.Equal(string.Empty, vm.ErrorMsg);
        }

        [Fact]
        public void FormulaEditor_PageWithoutSampleRate_TakesThePointIndexAsX()
        {
            // A sample rate of 0 makes x the point index 0 to 3, so 2*x+1 gives 1, 3, 5 and 7.
            var (_, results) = OpenFormulaEditor("2*x+1", 0);
            Assert.Equal(new List<float> { 1, 3, 5, 7 }, Assert.Single(results).Parameters.GetValue<List<float>>("waveData"));
        }

        [Theory]
        [InlineData("(x+1")]
        [InlineData("x+")]
        public void FormulaEditor_MalformedFormula_ShowsErrorAndStaysOpen(string formula)
        {
            var (vm, results) = OpenFormulaEditor(formula);
            Assert.Empty(results);
            Assert.NotEmpty(vm.ErrorMsg);
        }
    }
}
