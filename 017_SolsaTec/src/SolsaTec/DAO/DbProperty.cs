namespace SolsaTec.DAO
{
    /// <summary>
    /// Where a property lives: the table (Type) and the key (Name) in it.
    /// </summary>
    public static class DbProperty
    {
        public static class Type
        {
            /// <summary>
            /// The internal property table of RenleniaDb.
            /// </summary>
            public static readonly string META = PropertyDAO.PROPERTY_KEY_INTERNAL;
        }

        public static class Name
        {
            public const string PASSWORD_HASH = Property.PROPERTY_KEY_BCRYPT_PWD_HASH;
        }
    }
}
