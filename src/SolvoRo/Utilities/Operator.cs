namespace SolvoRo.Utilities
{
    /// <summary>
    /// Represents a binary or unary operator for use by e.g. dynamic methods using the emit API.
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// Member order sets the underlying values, so append new operators at the end.
        /// </summary>
        Equality,
        Inequality,
        Addition,
        Subtraction,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
    }
}
