/*
 * Resolves named databases: either from a prior registration, or from an initializer supplied at
 * lookup time when the name is not yet cached.
 */
using System;

namespace Zenberex.Mobile.Data.Db
{
    public interface IDatabaseManager
    {
        ISQDatabase GetDatabase(string name);
        
        ISQDatabase GetDatabase(string name, IDatabaseInitializer createIfNotRegistered);

        ISQDatabase GetDatabase(string name, Lazy<IDatabaseInitializer> createIfNotRegistered);
        
        bool IsDatabaseRegistered(string name);
        
        void RegisterDatabase(string name, IDatabaseInitializer create); 
    }
}
