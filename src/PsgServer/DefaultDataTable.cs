/*
 * Exchanges one database table with XML files. Load and LoadEntity fill a DataTable through the
 * current Server's shared sqlcon and write outFileName.xsd plus an XmlSerializer outFileName.xml.
 * Save reads a file of that form from Server.SqlDirectory and pushes its changes to the table
 * named inside it. Each method opens the connection only around the database call and closes it in
 * finally, and errors go to the server's smsg.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace PsgServer
{
    public class DefaultDataTable
    {
        SqlConnection sqlcon;
        Server server;
        /// <summary>
        /// Reads Utils.server, so a Server must already be stored there with its sqlcon created.
        /// </summary>
        public DefaultDataTable()
        {
                server = Utils.server;
            sqlcon = server.sqlcon;
        }

        public void Load(string nameEntity, string fieldKeyEntity, Object[] param, string outFileName)
        {
            DataTable dt = new DataTable(nameEntity);
            sqlcon.sqlcommand = string.Format("select * from {0} where {1} = ? or 'null' = ? ", SqlConnection.Quote(nameEntity), SqlConnection.Quote(fieldKeyEntity));
            // The first entry goes to AddValue once for each ? mark. With param[0] = "5" only rows
            // whose key is 5 match, while the string null makes 'null' = ? true and selects every
            // row. Entries from index 1 on go to filters.
            sqlcon.AddValue(param[0]);
            sqlcon.AddValue(param[0]);
            sqlcon.filters(param,1);
            sqlcon.cmd.CommandText = sqlcon.sqlcommand;
            sqlcon.adapter.SelectCommand = sqlcon.cmd;
            sqlcon.adapter.SelectCommand.Connection = sqlcon.conn;
           
            try
            {
                sqlcon.Open();
                sqlcon.adapter.Fill(dt);
            }
            catch (Exception ex)
            {
                server.smsg(ex.Message);
                // A failed query writes no files.
                return;
            }
            finally
            {
                sqlcon.Close();
            }

              dt.WriteXmlSchema(outFileName + ".xsd");

                System.Xml.Serialization.XmlSerializer xmlS = new XmlSerializer(typeof(DataTable));
                TextWriter tWriter = new StreamWriter(outFileName + ".xml");
                xmlS.Serialize(tWriter, dt);
                tWriter.Close();
        }

        /// <summary>
        /// Works like Load, but runs the caller's SQL text unchanged and writes the same file pair.
        /// </summary>
        public void LoadEntity(string nameEntity, string cmd, Object[] param, string outFileName)
        {
            DataTable dt = new DataTable(nameEntity);
            sqlcon.sqlcommand = cmd;
            sqlcon.cmd.CommandText = sqlcon.sqlcommand;
            sqlcon.adapter.SelectCommand = sqlcon.cmd;
            sqlcon.adapter.SelectCommand.Connection = sqlcon.conn;

            try
            {
                sqlcon.Open();
                sqlcon.adapter.Fill(dt);
            }
            catch (Exception ex)
            {
                server.smsg(ex.Message);
                return;
            }
            finally
            {
                sqlcon.Close();
            }

            dt.WriteXmlSchema(outFileName + ".xsd");

            System.Xml.Serialization.XmlSerializer xmlS = new XmlSerializer(typeof(DataTable));
            TextWriter tWriter = new StreamWriter(outFileName + ".xml");
            xmlS.Serialize(tWriter, dt);
            tWriter.Close();
        }

        public void Save(string fileXmlEntity)
        {
            DataTable dt;
            XmlSerializer XmlS = new XmlSerializer(typeof(DataTable));
            using (FileStream fs = new FileStream(Server.SqlDirectory + fileXmlEntity + ".xml", FileMode.Open))
                dt = (DataTable)XmlS.Deserialize(fs);

            sqlcon.cmd.CommandText = "select * from " + SqlConnection.Quote(dt.TableName);
            sqlcon.adapter.SelectCommand = sqlcon.cmd;
            sqlcon.adapter.SelectCommand.Connection = sqlcon.conn;

            // The builder is never referenced again. Constructing it attaches it to the adapter,
            // so Update can derive insert, update and delete commands from the select above.
            OdbcCommandBuilder builder = new OdbcCommandBuilder(sqlcon.adapter);
            

            

            try
            {
                sqlcon.Open();
                sqlcon.adapter.Update(dt);
            }
            catch (Exception ex)
            {
                server.smsg(ex.Message);
            }
            finally
            {
                sqlcon.Close();
            }
        }
        
    }
} // end DefaultDataTable.cs
