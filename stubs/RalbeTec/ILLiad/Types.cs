// Stands in for the maker's shared library: the kinds of request.
namespace RalbeTec.ILLiad
{
    /// <summary>
    /// Stored as the text 'Borrowing', 'Lending' or 'Doc Del'.
    /// </summary>
    public enum ProcessType
    {
        Borrowing,
        Lending,
        DocDel
    }

    public enum RequestType
    {
        Loan,
        Article
    }
}
