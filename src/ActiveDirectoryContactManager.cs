/*
 * Offers static searches over users and groups, separately or together. Each method passes its
 * query, and the pOnlyOne flag where given, unchanged to ConcreteFactory, inherited from
 * UtilitiesAbstractFactory, and returns the List of ActiveDirectoryContact it yields.
 */
namespace Utilities {
    using System.Collections.Generic;
    using Interfaces;

    public class ActiveDirectoryContactManager : UtilitiesAbstractFactory<IActiveDirectoryContactManager> {

        public static List<ActiveDirectoryContact> searchUsersAndGroups(string pQuery) {
            return ConcreteFactory.searchUsersAndGroups(pQuery);
        }

        public static List<ActiveDirectoryContact> searchUsers(string pQuery) {
            return ConcreteFactory.searchUsers(pQuery);
        }

        /// <summary>
        /// How pOnlyOne limits the results is decided entirely by ConcreteFactory; this overload
        /// only passes it on.
        /// </summary>
        public static List<ActiveDirectoryContact> searchUsers(string pQuery, bool pOnlyOne) {
            return ConcreteFactory.searchUsers(pQuery, pOnlyOne);
        }

        public static List<ActiveDirectoryContact> searchGroups(string pQuery) {
            return ConcreteFactory.searchGroups(pQuery);
        }

        public static List<ActiveDirectoryContact> searchGroups(string pQuery, bool pOnlyOne) {
            return ConcreteFactory.searchGroups(pQuery, pOnlyOne);
        }

    }
}
