/*
 * Holds one staff member's record: numeric id, name, login, an optional node id, a directory GUID
 * and a limited-access flag. It can be built empty, from explicit values, or from a DataRow whose
 * named columns are read through Utility.ReadDataRowValue and cast to each property's type.
 */
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common
{
    using Utility = PrivaVia.Database.Utility;

    /// <summary>
    /// Summary description for Employee.
    /// </summary>
    public class Employee
    {

        #region Property definitions

        protected int _staffid = 0;
        public int Staffid
        {
            get
            {
                return _staffid;
            }
            set
            {
                _staffid = value;
            }
        }

        protected string _name = string.Empty;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        protected string _login = string.Empty;
        public string Login
        {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
            }
        }

        protected long? _nodeId = null;
        public long? NodeId
        {
            get
            {
                return _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }

        /// <summary>
        /// ID from AD
        /// </summary>
        private string _ADObjectGUID = string.Empty;
        public string ADObjectGUID
        {
            get
            {
                return _ADObjectGUID;
            }
            set
            {
                _ADObjectGUID = value;
            }
        }

        protected bool _limitedUserAccess = false;
        public bool LimitedUserAccess
        {
            get
            {
                return _limitedUserAccess;
            }
            set
            {
                _limitedUserAccess = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its initializer: id 0, empty strings, no node id and access not
        /// limited.
        /// </summary>
        public Employee()
        {
        }

        /// <summary>
        /// Copies each argument straight into its field without checks, so a null name, login or
        /// GUID stays null here, unlike the empty strings the default constructor leaves.
        /// </summary>
        public Employee(int Staffid, string Name, string Login, long? NodeId, string ADObjectGUID,bool limitedUserAccess)
        {
            _staffid = Staffid;
            _name = Name;
            _login = Login;
            _nodeId = NodeId;
            _ADObjectGUID = ADObjectGUID;
            _limitedUserAccess = limitedUserAccess;
        }

		public Employee( System.Data.DataRow row )
		{
            // Each value must unbox to exactly the cast type; a null value fails the int and bool
            // casts, and an int in the long column would throw.
            this.Staffid = (int)Utility.ReadDataRowValue(row, "staffid");
            Name = (string)Utility.ReadDataRowValue(row, "name");
            Login = (string)Utility.ReadDataRowValue(row, "login");
            // Casting to long? lets a null value become a missing node id instead of throwing.
            NodeId = (long?)Utility.ReadDataRowValue(row, "nodeId");
            ADObjectGUID = (string)Utility.ReadDataRowValue(row, "ADObjectGUID");
            LimitedUserAccess = (bool)Utility.ReadDataRowValue(row, "LimitedUserAccess");
        }

        #endregion
	}
}
