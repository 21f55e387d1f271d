/*
 * Defines an empty class with only a parameterless constructor and no state.
 */
namespace CatChecker.TestLibrary
{
    public class TestConstraint
    {
        public TestConstraint(){}
    }
}
