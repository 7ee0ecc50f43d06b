namespace SolsaTec.Common
{
    public static class OperationTypeExtension
    {
        /// <summary>
        /// True for the two kinds of change that give an object a new path.
        /// </summary>
        public static bool IsRenameOrMove(this OperationType operationType)
        {
            return operationType == OperationType.Rename || operationType == OperationType.Move;
        }
    }
}
