using System.Linq;

namespace DorsaLix
{
    /// <summary>
    /// The document database of TWS.
    /// </summary>
    public interface IDatabase
    {
        /// <summary>
        /// Opens the database server; a null or empty connection string takes the one of the
        /// application settings.
        /// </summary>
        void Initialize(string connectionString);

        /// <summary>
        /// LINQ access to the documents of type T.
        /// </summary>
        IQueryable<T> Queryable<T>();

        /// <summary>
        /// Inserts the document, or replaces the stored one with the same id; an empty id is
        /// generated first.
        /// </summary>
        void Save<T>(T document);

        /// <summary>
        /// Guid of the current conversation of any of these persons, created when there is none.
        /// </summary>
        string GetCurrentConversationIdByPersonGuids(string[] personGuids);
    }
}
