/*
 * Holds the identity values that the license calls send: the computer id, computer name, user name
 * and user domain. Each getter replaces an empty value on first read, so assigning null or "" to
 * ComputerId makes the next read return the machine name. UserName and UserDomain always fall back
 * to fixed literal strings. ToString joins the four values with ", ".
 */
namespace GARVAREN.Soraco
{
    using System;

    internal class LicenseInitInfo
    {
        private string computerId = string.Empty;
        internal string ComputerId
        {
            get
            {
                if (String.IsNullOrEmpty(computerId))
                {
                    computerId = Environment.MachineName;
                }
                return computerId;
            }
            set
            {
                computerId = value;
            }
        }

        private string computerName = string.Empty;
        internal string ComputerName
        {
            get
            {
                if (String.IsNullOrEmpty(computerName))
                {
                    computerName = Environment.MachineName;
                }
                return computerName;
            }
        }

        private string userName = string.Empty;
        internal string UserName
        {
            get
            {
                if (String.IsNullOrEmpty(userName))
                {
                    userName = "janedoe@test";
                }
                return userName;
            }
        }

        private string userDomain = string.Empty;
        internal string UserDomain
        {
            get
            {
                if (String.IsNullOrEmpty(userDomain))
                {
                    userDomain = "testdomain";
                }
                return userDomain;
            }
        }

        public override string ToString()
        {
            return ComputerId + ", " + ComputerName + ", " + UserName + ", " + UserDomain;
        }

    }
}
