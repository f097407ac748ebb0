/*
 * Wraps System.DirectoryServices calls against Active Directory to build LDAP paths, find or
 * create security groups, look up accounts by sAMAccountName, replace a group's membership and
 * list users or groups under a container. GetGroup, GetUsers and GetGroups bind through
 * GetFullPath, which appends the _DC suffix chosen by the constructor. FindAccounts and
 * SetGroupUsers search from the default domain instead. SetGroupUsers first calls GetGroupMembers
 * to read the current member list in ranged batches, removes those members, then adds the people
 * found by a search and commits once.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;

namespace PrivaVia.Windows.LDAP
{
    public class ADHandler
    {
        //DC is a  'domain component' of the active directory.
        //for adding ou's and objects, additional subdomains (dc=dccode) would be added
        private string _DC = null;

        /// <summary>
        /// Each character outside ASCII letters and digits becomes an underscore and the result is
        /// uppercased, so "Sales-Team 2" becomes "SALES_TEAM_2".
        /// </summary>
        public static string FixGroupName(string groupName)
        {
            return  Regex.Replace(groupName, "[^a-zA-Z0-9]", "_").ToUpper();
        }

        /// <summary>
        /// Byte 0 is the revision, byte 1 the sub-authority count, bytes 2 to 7 the big-endian
        /// authority, then 4 bytes per sub-authority. Example: 01 02 00 00 00 00 00 05 20 00 00 00
        /// 20 02 00 00 gives revision 1, authority 5 and sub-authorities 32 and 544, so the result
        /// is "S-1-5-32-544".
        /// </summary>
        public static string ConvertByteToStringSid(byte[] sidBytes)
        {
            StringBuilder strSid = new StringBuilder();

            short revision = 0;
            strSid.Append("S-");

            try
            {
                // Add SID revision.
                strSid.Append(sidBytes[0].ToString());
                // Next six bytes are SID authority value.
                if (sidBytes[2] != 0 || sidBytes[3] != 0)
                {
                    string strAuth = String.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}",
                        (Int16)sidBytes[2],
                        (Int16)sidBytes[3],
                        (Int16)sidBytes[4],
                        (Int16)sidBytes[5],
                        (Int16)sidBytes[6],
                        (Int16)sidBytes[7]);
                    strSid.Append("-");
                    strSid.Append(strAuth);
                }
                else
                {
                    // Bytes 2 and 3 are zero on this branch, so bytes 4 to 7 hold the authority,
                    // combined most significant first: 00 00 00 05 yields 5.
                    long iVal = (Int32)sidBytes[7] +
                                (Int32)(sidBytes[6] << 8) +
                                (Int32)(sidBytes[5] << 16) +
                                (Int32)(sidBytes[4] << 24);
                    strSid.Append("-");
                    strSid.Append(iVal.ToString());
                }

                // Get sub authority count...
                revision = Convert.ToInt16(sidBytes[1]);

                // Iterate all sub-authorities...
                int byteOffset = 0;
                // Sub-authorities start at offset 8 and take 4 bytes each, so the third one is
                // read at offset 16. BitConverter reads them in machine byte order. An array
                // shorter than 8 + 4 × count makes a read throw, and the catch block passes that
                // exception on unchanged.
                for (int i = 0; i < revision; i++)
                {
                    byteOffset = 8 + (i * 4);
                    UInt32 subAuthority = BitConverter.ToUInt32(sidBytes, byteOffset);
                    strSid.Append("-");
                    strSid.Append(subAuthority.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
            return strSid.ToString();
        }

        /// <summary>
        /// Takes the domain suffix from the AD_DC app setting. A missing key leaves _DC as an empty
        /// string, so the paths built from it carry no domain components.
        /// </summary>
        public ADHandler()
        {
            string DC = ConfigurationManager.AppSettings["AD_DC"];
            _DC = DC ?? String.Empty;
            _AdUsername = "";
            _AdPassword = "";
            //credentials used for the handler when executing queries, otherwise the user executing the code will be used
        }
        public ADHandler(string DC)
        {
            _DC = DC;
            _AdUsername = "";
            _AdPassword = "";
            //credentials used for the handler when executing queries, otherwise the user executing the code will be used
        }
        private string _AdUsername = "";
        private string _AdPassword = "";
        /// <summary>
        /// Only GetGroup's first lookup uses these credentials, and only when the username is not
        /// empty. Every other bind in this class passes no credentials.
        /// </summary>
        public ADHandler(string DC, string AdUsername, string AdPassword)
        {
            _DC = DC;
            _AdUsername = AdUsername;
            _AdPassword = AdPassword;
        }


        public string GetFullPath(string subpath)
        {
            return "LDAP://" + (subpath == "" ? "" : subpath + ",") + _DC;
        }

        public string GetGroupFullPath(string groupName, string OU)
        {
            return GetFullPath("CN=" + groupName + (OU == "" ? "" : "," + OU));
        }

        /// <summary>
        /// Runs a base search at the group's expected path, for example CN=Admins,OU=Groups plus
        /// the suffix. A hit returns a new entry bound to the result's path. On a miss it returns
        /// null, or with createIfNonExisting creates the group in the OU container (the domain root
        /// when OU is empty), sets its description, type and sAMAccountName, and saves it with
        /// SetInfo.
        /// </summary>
        public DirectoryEntry GetGroup(string groupName, string OU, bool createIfNonExisting)
        {
            string fullPath = GetGroupFullPath(groupName, OU);
            DirectoryEntry de = null;
            if (_AdUsername != "")
                de = new DirectoryEntry(fullPath, _AdUsername, _AdPassword);
            else
                de = new DirectoryEntry(fullPath);

            DirectorySearcher ds = new DirectorySearcher(de);
            ds.PropertiesToLoad.Clear();

            SearchResult searchResult = null;
            try
            {
                searchResult = ds.FindOne();
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // Only a COM error whose message starts with this text counts as a missing group.
                // Any other failure propagates to the caller.
                if (comEx.Message.StartsWith("There is no such object on the server"))
                    searchResult = null;
                else
                    throw;
            }

            if (searchResult != null)
            {
                DirectoryEntry group = new DirectoryEntry(searchResult.Path);
                return group;
            }
            else
            {
                if (!createIfNonExisting)
                    return null;

                DirectoryEntry folder = new DirectoryEntry(GetFullPath(OU));
                DirectoryEntry newGroup = (DirectoryEntry)folder.Invoke("Create", "Group", "CN=" + groupName);
                newGroup.Invoke("Put", "Description", "Created automatically by PrivaVia.LDAP.ADHandler.GetGroup at " + DateTime.Now.ToString());
                //global, security enabled group
                newGroup.Invoke("Put", "groupType", unchecked((int)0x80000002));
                // The sAMAccountName equals the CN, so FindAccounts can later find the group by
                // the same name passed here.
                newGroup.Invoke("Put", "sAMAccountName", groupName);

                //Call SetInfo to save the new group to the directory object.
                newGroup.Invoke("SetInfo");

                return newGroup;
            }
        }

        /// <summary>
        /// Writes backslash, asterisk, parentheses and NUL as a backslash plus two hex digits, so
        /// each is matched literally instead of acting as filter syntax. For example, "a*(b)"
        /// becomes "a\2a\28b\29". Other characters pass through, and null comes back as null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
                return value;

            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Builds one OR filter with a test per name, so {"jdoe","Admins"} gives
        /// "(|(samaccountname=jdoe)(samaccountname=Admins))", limited to person or group objects.
        /// An empty array returns null rather than an empty collection.
        /// </summary>
        public SearchResultCollection FindAccounts(string[] UserAndGroups)
        {
            if (UserAndGroups.Length == 0)
                return null;

            //build query
            string userandgroupsquery = "(|";
            foreach (string u_or_g in UserAndGroups)
                userandgroupsquery += String.Format("(samaccountname={0})", EscapeLdapFilterValue(u_or_g));
            userandgroupsquery += ")";

            // A DirectoryEntry with no path binds to the default domain of the running process, so
            // this search ignores _DC and the stored credentials.
            DirectoryEntry _directoryentry = new DirectoryEntry();
            DirectorySearcher ds = new DirectorySearcher(_directoryentry);
            ds.PropertiesToLoad.Clear();
            ds.PropertiesToLoad.Add("samaccountname");
            ds.Filter = String.Format("(&(|(objectCategory=person)(objectCategory=group)){0})", userandgroupsquery);
            ds.PageSize = 100;
            SearchResultCollection results = ds.FindAll();
            for (int i = 0; i < results.Count; i++)
            {
                Console.WriteLine("found:'{0}':'{1}'", results[i].Properties["samaccountname"][0].ToString(), results[i].Path);
            }
            return results;
        }

        /// <summary>
        /// Replaces the whole membership. Every current member is removed, then each person whose
        /// sAMAccountName is in users is added, and CommitChanges runs last. Names with no match
        /// and group names are skipped, because the filter keeps person objects only. An empty list
        /// leaves the group empty. Elements are cast to string by the foreach, so other types throw
        /// InvalidCastException.
        /// </summary>
        public void SetGroupUsers(DirectoryEntry theGroup, System.Collections.ArrayList users)
        {
            //first remove the peeps
            string[] memberList = GetGroupMembers(theGroup);
            foreach (string path in memberList)
            {
                theGroup.Invoke("Remove", "LDAP://" + path);
            }

            //then add others
            if (users.Count > 0)
            {
                //build query
                string userandgroupsquery = "(|";
                foreach (string u_or_g in users)
                    userandgroupsquery += String.Format("(samaccountname={0})", EscapeLdapFilterValue(u_or_g));
                userandgroupsquery += ")";

                DirectoryEntry _directoryentry = new DirectoryEntry();
                DirectorySearcher ds = new DirectorySearcher(_directoryentry);
                ds.PropertiesToLoad.Clear();
                ds.Filter = String.Format("(&(objectCategory=person){0})", userandgroupsquery);
                ds.PageSize = 100;
                SearchResultCollection results = ds.FindAll();
                for (int i = 0; i < results.Count; i++)
                {
                    theGroup.Invoke("Add", results[i].Path);
                    Console.WriteLine("new member:'{0}' added", results[i].Path);
                }
            }
            theGroup.CommitChanges();
        }

        /// <summary>
        /// Searches the whole subtree under GetFullPath(subpath) and opens a DirectoryEntry per
        /// hit. In Active Directory, computer accounts also carry objectClass user, so they appear
        /// too. GetGroups below follows the same pattern for groups.
        /// </summary>
        public DirectoryEntry[] GetUsers(string subpath)
        {
            DirectoryEntry deBegin = new DirectoryEntry(GetFullPath(subpath));

            DirectorySearcher ds = new DirectorySearcher(deBegin);

            ds.Filter = "(&(objectClass=user))";
            ds.SearchScope = SearchScope.Subtree;
            ds.PageSize = 100;

            SearchResultCollection results = ds.FindAll();

            DirectoryEntry[] userDirEntries = new DirectoryEntry[results.Count];

            for (int i = 0; i < results.Count; i++)
            {
                SearchResult result = results[i];
                userDirEntries[i] = result.GetDirectoryEntry();
            }

            return userDirEntries;
        }

        public DirectoryEntry[] GetGroups(string subpath)
        {
            DirectoryEntry deBegin = new DirectoryEntry(GetFullPath(subpath));

            DirectorySearcher ds = new DirectorySearcher(deBegin);
            ds.Filter = "(&(objectClass=group))";
            ds.SearchScope = SearchScope.Subtree;
            ds.PageSize = 100;

            SearchResultCollection results = ds.FindAll();
            DirectoryEntry[] groupDirEntries = new DirectoryEntry[results.Count];

            for (int i = 0; i < results.Count; i++)
            {
                SearchResult result = results[i];
                groupDirEntries[i] = result.GetDirectoryEntry();
            }
            return groupDirEntries;
        }

        /// <summary>
        /// Reads the member attribute in one plain property access and makes no ranged requests. It
        /// returns null when the search finds nothing.
        /// </summary>
        public string[] OldGetGroupMembers(DirectoryEntry group)
        {
            DirectorySearcher ds = new DirectorySearcher(group);
            ds.Filter = "(&(objectClass=group))";
            ds.SearchScope = SearchScope.Subtree;

            var groups = ds.FindOne();
            if (groups == null)
                return null;

            DirectoryEntry entry_ = groups.GetDirectoryEntry();

            var members = entry_.Properties["member"];
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            string[] membersArr = new string[members.Count];
            for (int i = 0; i < members.Count; i++)
            {
                al.Add(members[i]);
            }

            membersArr = (string[])al.ToArray(typeof(string));
            return membersArr;
        }

        /// <summary>
        /// Reads the member attribute in ranges of 1000, asking for "member;range=start-end". When
        /// fewer values remain, the server returns the attribute under an open-ended name such as
        /// "member;range=2000-*", so the exact key is missing. The loop then re-requests "start-*"
        /// and stops. With 2300 members the requests are 0-999, 1000-1999, 2000-2999 (missed), then
        /// 2000-* for the last 300. A 5-member group takes 0-999 (missed) then 0-*. An empty group
        /// ends after two misses with an empty array.
        /// </summary>
        public string[] GetGroupMembers(DirectoryEntry group)
        {
            DirectorySearcher ds = new DirectorySearcher(group);
            ds.Filter = "(objectClass=group)";

            uint pageSize = 1000;
            // Members is a multi-valued property so we need to get it in batches
            uint startVal = 0;
            uint endVal = startVal + (pageSize - 1);

            bool elementsRemaining = false;
            bool done = false;

            ArrayList respList = new ArrayList();
            do
            {
                string req;
                if (!elementsRemaining)
                {
                    req = string.Format("member;range={0}-{1}", startVal, endVal);
                }
                else
                {
                    req = string.Format("member;range={0}-*", startVal);
                }

                ds.PropertiesToLoad.Clear();
                ds.PropertiesToLoad.Add(req);
                var result = ds.FindOne();

                if (result.Properties.Contains(req))
                {
                    foreach (Object item in result.Properties[req])
                    {
                        respList.Add(item.ToString());
                    }
                    if (elementsRemaining)
                    {
                        done = true;
                    }
                }
                else
                {
                    if (elementsRemaining)
                        done = true;
                    else
                        elementsRemaining = true;
                }

                // startVal advances only while closed ranges keep succeeding. After a miss it
                // stays put, so the open request starts at the batch that was not returned.
                if (!elementsRemaining)
                {
                    startVal = endVal + 1;
                    endVal = startVal + (pageSize - 1);
                }

            } while (!done);
            return (string[])respList.ToArray(typeof(string));
        }
    }
}
