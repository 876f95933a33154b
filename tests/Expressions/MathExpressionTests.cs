using LORRAVIA;
using Xunit;

namespace Tests.Expressions
{
    public class MathExpressionTests
    {
        /// <summary>
        /// A variable whose name contains "pi" keeps its name; only the name pi is the constant.
        /// </summary>
        [Fact]
        public void SetExpression_VariableNameContainingPi_KeepsName()
        {
            var expression = new MathExpression();

            Assert.True(expression.setExpression("spin * pi", out string error), error);

            Assert.Contains("spin", expression.getVarNames());
        }
    }
}
