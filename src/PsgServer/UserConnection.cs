/*
 * Forwards smsg, main_connection, accept and getuserprop to whatever object is stored in obj,
 * calling its same-named members by reflection with BindingFlags.GetProperty. Unlike the matching
 * members of Server, these have no debug or null check, so each throws when obj is null. Server's
 * RunCommand stores its host object here.
 */
using System;
using System.Reflection;

namespace PsgServer
{
    public class UserConnection
    {
        /// <summary>
        /// Null until set from outside.
        /// </summary>
        public object obj = null;

        public UserConnection()
        {
        }

        public void smsg(string msg)
        {
            Type t = this.obj.GetType();
            t.InvokeMember("smsg",
                BindingFlags.GetProperty,
                null, this.obj, new object[] { msg });
        }

        public string main_connection
        {
            get
            {
                return (string)this.obj.GetType().InvokeMember("main_connection", BindingFlags.GetProperty, null, this.obj, null);
            }
        }

        public string accept(string cmd)
        {
            Type t = this.obj.GetType();
            return (string)t.InvokeMember("accept",
                BindingFlags.GetProperty,
                null, this.obj, new object[] { cmd });
        }

        public string getuserprop(string loginname, string property)
        {
            Type t = this.obj.GetType();
            return (string)t.InvokeMember("getuserprop",
                BindingFlags.GetProperty,
                null, this.obj, new object[] { loginname, property });
        }
    }
}
