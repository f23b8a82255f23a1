namespace TWS_Constants
{
    /// <summary>
    /// Physical database a DorsaLix entity is written to (CTargetDatabase); CDatabaseMongo opens the database
    /// of the same name. Entities without CTargetDatabase go to DORSALIX, the TWS database.
    /// </summary>
    public enum EDorsaLix
    {
        ADMIN,
        CLOUD,
        DORSALIX,
        DB_CORE,
        DB_EDITION,
        TWS_KEY_DATABASE,
        mongo,
        redis
    }
}
