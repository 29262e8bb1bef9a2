/*
 * Takes a person's identity details through one web method, passes them to the Zalnezo_Response
 * stored procedure and returns its result set as XML text. Verification_Request calls ZalnezoDB,
 * which builds a two-column name/value parameter table and hands it to VDO3SyncDataAccessSP; that
 * helper opens a connection from the "conn" app setting, fills a DataSet and closes the
 * connection. Most fields are static, so one copy is shared by every service instance and request
 * in the application domain, and CleanVars puts them back to their defaults. Other private helpers
 * check outlet users through stored procedures, run scalar SQL text, open readers and write text
 * to files.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.IO;


namespace ZALNEZO
{
    /// <summary>
    /// The service is published under the given XML namespace and display name, and its binding
    /// declares conformance to WS-I Basic Profile 1.1.
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = " http://ws.pellerel.example/zalnezo/", Name = "Pellerel Identity Verification Webservice")]
    public class TormeRa : System.Web.Services.WebService
    {
        #region Public Vars

        /// <summary>
        /// Every static field here holds one value per application domain, so a write made while
        /// handling one request is what any other concurrent request reads.
        /// </summary>
        public static int Zona = 0;
        public static decimal CostoEnvio = 0M; 
        public static decimal CostoEnvio_Moneda_Origen = 0M; 
        public static decimal CostoEnvio_Moneda_Destino = 0M;
        public static int operador = 0;
        public static int pedido = 0;
        /// <summary>
        /// Instance field, unlike most around it; BMValidateUser fills it from the "pub" column of
        /// the outlet check.
        /// </summary>
        public string pub = "";
        public static int Quantity = 0;
        public static int Id_Onix_Gen = 0;
        /// <summary>
        /// Starts at 1 rather than 0, and CleanVars restores 1.
        /// </summary>
        public static int ShipTo = 1;
        public static string domicilio_entrega = "";
        public static string codigo_postal = "";
        public static string provincia = "";
        public static string country_code = "";
        /// <summary>
        /// Starts as "A" rather than empty, and CleanVars restores "A".
        /// </summary>
        public static string estado_envio = "A";
        public static int tipo_envio = 0;
        public static decimal valor_envio = 0M;
        public static string moneda = "";
        public static int peso_envio = 0;
        public static int peso_pub = 0;
        public static decimal tipo_cambio = 0M;
        public static int filial = 0;
        public static decimal prod_envio = 0M;
        public static string prod_moneda = "";
        public static decimal prod_tipo_cambio = 0M;
        public static int modo_envio = 0;
        public static string localidad = "";
        public static string empresa = "";
        public static string contacto = "";
        public static string telefono = "";
        public static string email = "";
        public static string Moneda_Canal_Filial = "";
        public static string Moneda_Venta = ""; 
        public static decimal CambioProduccion_USD = 0M;
        public static decimal CambioCanal_USD = 0M;
        /// <summary>
        /// Set from the "ValidData" column and returned by BMValidateUser; when that procedure
        /// returns no rows it keeps its earlier value, which CleanVars makes false.
        /// </summary>
        public bool ValidData = false;
        public string CountryCanal = "";
        public int OutletId = 0;
        /// <summary>
        /// BMLoginUser counts a login as successful only when this ends up greater than zero.
        /// </summary>
        public int UserID = 0;
        public string SoportePub = "";
        public DataSet VDO3DSPendigJobs = null;
        public static bool ValidPub = false;
        public static decimal AdicionalFlete = 0M;
        public static decimal AdicionalSeguro = 0M;
        public static decimal CostoSeguro = 0M;
        public static decimal CostoFlete = 0M;
        public static string MonedaEnvio = "";
        /// <summary>
        /// Kept as text; both user checks overwrite it with the TTLDiff app setting before calling
        /// their procedures.
        /// </summary>
        public static string strTTLDiff = "0";
        public static string[,] arrDetalle_pedidos = null;
        public static int iXMLReg = 0;
        public static int iRenglon = 0;


        // Declaración de Variables Públicas
        public static int Pedido_StoreId;
        public static int Pedido_idfilialventa;
        public static int Pedido_negocio;
        public static string Pedido_tipo_pedido;
        public static int Pedido_id_filial_prod;
        public static decimal Pedido_prod_costo;
        public static string Pedido_prod_moneda;
        public static decimal Pedido_prod_tipo_cambio;
        public static decimal Pedido_tasa_prod;
        public static int Pedido_Quantity;
        public static decimal Pedido_Local_Costo;
        public static string Pedido_moneda_venta;
        public static decimal Pedido_canal_tipo_cambio;
        public static int Pedido_canal;
        public static decimal Pedido_tasa_destino;
        public static decimal Pedido_CostoEnvio_Moneda_Origen;
        public static decimal Pedido_CostoEnvio_Sumado_Moneda_Origen;
        public static decimal Pedido_CostoEnvio_Moneda_Destino;
        public static decimal Pedido_AdicionalFlete;
        public static decimal Pedido_AdicionalSeguro;
        public static decimal Pedido_CostoFlete;
        public static decimal Pedido_CostoSeguro;
        public static string Pedido_insTTLDiff;

        // Datos para conversiones
        public static decimal CoefAjusteTCFilialOrigen;
        public static decimal CoefAjusteTCFilialProduccion;

        // Moneda envío
        public static string moneda_envio;
        public static decimal valor_logistica;

        // Publicación
        public static bool PubAutorizadoCanal = false;
        // Verificación Tarjeta
        public static bool iValidTransaction = false;
        // Detalles de orden
        public static bool OrderHasRows = false;
        public static int iTransactionCode = 0;
        public static string iTransactionMessage = "";
        public static int OrderNumber = 0;

        // Detalle de Pedido 
        public static int Detalle_Pedido_Quantity;
        public static decimal Detalle_Pedido_tasa_editor;
        public static decimal Detalle_Pedido_Tipo_cambio_editor;

        // XMLFile
        public static string xmlFileName = "";
        // Datos Punto de Entrega
        public static int punto_entrega = 0;
        #endregion

        #region Clean Vars
        /// <summary>
        /// Resets the fields to their start values; because most are static, a call on one instance
        /// also clears what every other instance sees. Several shipping fields are assigned in both
        /// blocks, so the second block only repeats the first.
        /// </summary>
        private void CleanVars()
        {
            OrderNumber = 0;
            iTransactionCode = 0;
            iTransactionMessage = "";
            PubAutorizadoCanal = false;
            //Clean Vars

            Zona = 0;
            CostoEnvio = 0M; 
            CostoEnvio_Moneda_Origen  = 0M; 
            CostoEnvio_Moneda_Destino  = 0M;
            operador = 0;
            pedido = 0;
            pub = "";
            Quantity = 0;
            ShipTo = 1;
            domicilio_entrega = "";
            codigo_postal = "";
            provincia = "";
            country_code = "";
            estado_envio = "A";
            tipo_envio = 0;
            valor_envio = 0M;
            moneda = "";
            peso_envio = 0;
            peso_pub = 0;
            tipo_cambio = 0M;
            filial = 0;
            prod_envio = 0M;
            prod_moneda = "";
            prod_tipo_cambio = 0M;
            modo_envio = 0;
            localidad = "";
            empresa = "";
            contacto = "";
            telefono = "";
            email = "";
            Moneda_Canal_Filial = "";
            Moneda_Venta = ""; 
            CambioProduccion_USD = 0M;
            CambioCanal_USD = 0M;
            ValidData = false;
            CountryCanal = "";
            OutletId = 0;
            UserID = 0;
            SoportePub = "";
            VDO3DSPendigJobs = null;
            ValidPub = false;
            AdicionalFlete = 0M;
            AdicionalSeguro = 0M;
            CostoSeguro = 0M;
            CostoFlete = 0M;
            MonedaEnvio = "";
            strTTLDiff = "0";

            tipo_envio = 0;
            codigo_postal = "";
            provincia = "";
            country_code = "";
            ShipTo = 1;
            localidad = "";
            contacto = "";
            domicilio_entrega = "";
            telefono = "";
            email = "";
            empresa = "";
            Pedido_StoreId = 0;
            OutletId = 0;
            punto_entrega = 0;
            // These two get 1 rather than 0, matching neither their zero default nor the other
            // numeric resets.
            CoefAjusteTCFilialOrigen = 1;
            CoefAjusteTCFilialProduccion = 1;
            Pedido_idfilialventa = 0;
            Pedido_negocio = 0;
            Pedido_tipo_pedido = "";
            Pedido_id_filial_prod = 0;
            Pedido_prod_costo = 0;
            Pedido_prod_moneda = "";
            Pedido_prod_tipo_cambio = 0;
            Pedido_tasa_prod = 0;
            Pedido_Quantity = 0;
            Pedido_Local_Costo = 0;
            Pedido_moneda_venta = "";
            Pedido_canal_tipo_cambio = 0;
            Pedido_canal = 0;
            Pedido_tasa_destino = 0;
            Pedido_CostoEnvio_Moneda_Origen = 0;
            Pedido_CostoEnvio_Moneda_Destino = 0;
            Pedido_AdicionalFlete = 0;
            Pedido_AdicionalSeguro = 0;
            Pedido_CostoFlete = 0;
            Pedido_CostoSeguro = 0;
            Pedido_insTTLDiff = "0";
            Detalle_Pedido_Quantity = 0;
            Detalle_Pedido_tasa_editor = 0;
            Detalle_Pedido_Tipo_cambio_editor = 0;


            iXMLReg = 0;
            iRenglon = 0;
        }
        #endregion

        #region Funciones con Base de Datos 
        /// <summary>
        /// Reads the TTLDiff setting, calls BGK_ValidaDatosOutlet with all five values sent as
        /// text, and copies each returned row's columns into fields. With several rows the last
        /// one's values remain; with none, nothing is copied and the current ValidData is returned.
        /// </summary>
        private bool BMValidateUser(int idTitulo, int OutletId, string OutletUserId, string Password, string SoporteTipo)
        {
            // Obtengo parámetros del App-config

            strTTLDiff = System.Configuration.ConfigurationManager.AppSettings["TTLDiff"].ToString();

            // Declaración de Variables para SP 
            DataSet ds;

            // Declaración de Variebles recupero datos 
            DataTable dt;

            // Elijo el SP que voy a llamar y sus parámetros        
            // Declaro los Parámetros
            string[,] ArrParams = new string[5, 2] { { "@idTitulo", idTitulo.ToString() },
                                                    { "@Canal", OutletId.ToString() },
                                                    { "@Usuario", OutletUserId }, 
                                                    { "@Clave", Password },
                                                    { "@Soporte", SoporteTipo }
                                                    };

            // Llamo al SP
            ds = VDO3SyncDataAccessSP("BGK_ValidaDatosOutlet", ArrParams, "Outlet");

            // Only the first table of the DataSet is read, which VDO3SyncDataAccessSP names
            // "Outlet" here.
            if (ds.Tables[0].Rows.Count != 0)
            {
                // Asigno recordset
                using (dt = ds.Tables[0])
                {
                    // Recorro la tabla obteniendo los valores
                    foreach(DataRow myRow in dt.Rows)
                    {
                        // Convert.ToBoolean on text accepts only "True" or "False" in any case,
                        // which is what a bit column gives through ToString; any other text throws
                        // FormatException.
                        ValidData = Convert.ToBoolean(myRow["ValidData"].ToString());
                        pub = myRow["pub"].ToString();
                        CountryCanal = myRow["CountryCanal"].ToString();
                        // The parameter named OutletId hides the field, so "this." is what makes
                        // the returned value land in the field.
                        this.OutletId = Convert.ToInt32(myRow["OutletId"].ToString());
                        UserID = Convert.ToInt32(myRow["UserID"].ToString());
                        SoportePub = myRow["SoportePub"].ToString();

                    }
                }
            }
            // Limpio el DataSet
            ds.Dispose();

            return ValidData;
        }
        /// <summary>
        /// Calls BGK_ValidaUsuarios with outlet, user and password, copies OutletId and UserID from
        /// the returned rows, and decides success from UserID alone, not from the row count.
        /// </summary>
        private bool BMLoginUser(int OutletId, string OutletUserId, string Password)
        {
            // Obtengo parámetros del App-config
            strTTLDiff = System.Configuration.ConfigurationManager.AppSettings["TTLDiff"].ToString();

            // Declaración de Variables para SP 
            DataSet ds;

            // Declaración de Variebles recupero datos 
            DataTable dt;

            // Declaración de Variebles
            bool ReturnValue = false;

            // Elijo el SP que voy a llamar y sus parámetros        
            // Declaro los Parámetros
            string[,] ArrParams = new string[3, 2] { 
                                                    { "@Canal", OutletId.ToString() },
                                                    { "@Usuario", OutletUserId }, 
                                                    { "@Clave", Password }
                                                    };

            // Llamo al SP
            ds = VDO3SyncDataAccessSP("BGK_ValidaUsuarios", ArrParams, "Outlet");

            // When no row comes back UserID is not touched, so the result then depends on the
            // value already held, which CleanVars sets to 0.
            if (ds.Tables[0].Rows.Count != 0)
            {
                // Asigno recordset
                using (dt = ds.Tables[0])
                {
                    // Recorro la tabla obteniendo los valores
                    foreach(DataRow myRow in dt.Rows)
                    {
                        // Same shadowing as in BMValidateUser: the field is written, not the
                        // OutletId parameter.
                        this.OutletId = Convert.ToInt32(myRow["OutletId"].ToString());
                        UserID = Convert.ToInt32(myRow["UserID"].ToString());
                    }
                }
            }
            // Limpio el DataSet
            ds.Dispose();

            // Validación
            if (UserID > 0)
            {
                ReturnValue = true;
            }
            else
            {
                ReturnValue = false;
            }
            
            return ReturnValue;
        }

        /// <summary>
        /// validateUser is always true, so the procedure is always called; the seven values, date
        /// of birth included, are sent as text exactly as received.
        /// </summary>
        private DataSet ZalnezoDB(string FirstName, string SurName, string Gender, string StreetAddress, string ZipCode, string DateOfBirth, string IDNumber)
        {
            bool validateUser = true;
            DataSet ds = null;
            if (validateUser)
            {
                // Declaro los Parámetros
                string[,] ArrParams = new string[7, 2] { { "@FirstName", FirstName },
                                                    { "@SurName", SurName },
                                                    { "@Gender", Gender },
                                                    { "@StreetAddress", StreetAddress },
                                                    { "@ZipCode", ZipCode },
                                                    { "@DateOfBirth", DateOfBirth }, 
                                                    { "@IDNumber", IDNumber }
                                                    };

                // Llamo al SP
                ds = VDO3SyncDataAccessSP("Zalnezo_Response", ArrParams, "Outlet");
            }
            // Returns whatever VDO3SyncDataAccessSP built, with the first result table named
            // "Outlet".
            return ds;
        }
        #endregion
        #region WEBMETODOS

		/// <summary>
		/// Turns the procedure's DataSet into text with GetXml and puts an XML declaration in
		/// front, since GetXml does not write one.
		/// </summary>
		[WebMethod]
        public string Verification_Request(string username, string password, string FirstName, string SurName, string Gender, string StreetAddress, string ZipCode, string DateOfBirth, string IDNumber)
        {
		DataSet ds = null;
		string get_response = null;
		ds = ZalnezoDB(FirstName, SurName, Gender, StreetAddress, ZipCode, DateOfBirth, IDNumber);
        // The DataSet is created without a name, so the root element is NewDataSet; one row with a
        // column Result holding "OK" gives
        // <NewDataSet><Outlet><Result>OK</Result></Outlet></NewDataSet>. Columns holding DBNull
        // are left out, and an empty DataSet gives only the empty root element.
        get_response = ds.GetXml();
        // The declaration is plain string text joined in front, so it names ISO-8859-1 whatever
        // encoding later carries the string.
        get_response = "<?xml version='1.0' encoding='ISO-8859-1'?>" + get_response;

		return get_response;
        }

        #endregion
        //CODIGO ADICIONAL
        #region Métodos Adicionales
        private string RemoveQuotes(string CleanMe)
        {
            // Character class matching one single or one double quote.
            string pattern = @"['""]";
            string ret_val = "";

            // Every match is removed, so "O'Neil" becomes "ONeil"; a null input makes
            // Regex.Replace throw ArgumentNullException.
            ret_val = System.Text.RegularExpressions.Regex.Replace(CleanMe, pattern, String.Empty);
            return ret_val;

        }
        #endregion
        #region Funciones V3

        
        /// <summary>
        /// Runs a text command and returns the first column of the first row as an int.
        /// </summary>
        private int VDO3StringSQL(string strSQL)
        {
            SqlConnection myConnection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            // Closing a connection that was never opened does nothing; any exception from it is
            // discarded.
            try { myConnection.Close(); } catch { };
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConnection;
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = strSQL;

            int iId = 0;
            // Convert.ToInt32 turns a null result (no rows) into 0, but a DBNull value throws
            // InvalidCastException; the finally block closes the connection on either path.
            try { iId = Convert.ToInt32(myCommand.ExecuteScalar()); }
            finally { myConnection.Close(); }

            return iId;

        }
        
        /// <summary>
        /// Each call opens its own connection, runs the stored procedure and returns a new DataSet
        /// holding the rows in memory, so the connection is closed before the caller reads
        /// anything.
        /// </summary>
        private DataSet VDO3SyncDataAccessSP(string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection myConnection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            // An empty table name falls back to "ZALNEZOWS"; Fill names the first result table
            // with it and any later ones with 1, 2 and so on added, for example ZALNEZOWS1.
            if (daTableName == "") { daTableName = "ZALNEZOWS"; }
            try { myConnection.Close(); } catch { };
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConnection;
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = strStoreName;

            // GetLength(0) is the number of rows in the parameter array, each row holding name
            // then value, so the 5×2 array from BMValidateUser adds five parameters.
            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                // Values are passed as strings, so SqlClient infers a text parameter type and the
                // procedure receives text for every argument.
                myCommand.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }

            SqlDataAdapter da = new SqlDataAdapter(myCommand);

            DataSet ds = new DataSet();
            // Fill leaves an already open connection open, so the finally block is what closes it,
            // whether or not Fill throws.
            try { da.Fill(ds, daTableName); }
            finally { myConnection.Close(); }

            return ds;

        }

        /// <summary>
        /// Returns an open reader instead of a filled DataSet; with CloseConnection, closing the
        /// reader closes the connection, so the caller owns the reader and has to close it.
        /// </summary>
        private SqlDataReader VDO3SyncDataAccessSPCF(string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection myConnection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "") { daTableName = "ZALNEZOWS"; }
            try { myConnection.Close(); } catch { };
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConnection;
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = strStoreName;

            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                myCommand.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }



            SqlDataReader myReader = null;
            // On failure the connection is closed here and the same exception is rethrown with its
            // original stack.
            try { myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection); }
            catch { myConnection.Close(); throw; }

            return myReader;

        }

        /// <summary>
        /// Writes the text plus a line break to the end of the file, creating the file if it is
        /// missing; ReadWrite sharing lets other handles keep the file open meanwhile.
        /// </summary>
        public void VDO3XML2File(string LogFilePath, string Texto)
        {

            FileStream fs = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter s = new StreamWriter(fs);
            s.WriteLine(Texto);
            s.Flush();
            // Closing the writer also closes the underlying FileStream.
            s.Close();

        }
        public void VDO3XML2File(string LogFilePath, string Texto, bool doOverWrite)
        {

            // When doOverWrite is true, FileMode.Create empties an existing file before writing;
            // when false it appends like the overload above.
            FileStream fs = new FileStream(LogFilePath, doOverWrite ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter s = new StreamWriter(fs);
            s.WriteLine(Texto);
            s.Flush();
            s.Close();

        }
        #endregion


        #region Funciones V4
        /// <summary>
        /// Like VDO3SyncDataAccessSP but fills the caller's DataSet and returns that same instance,
        /// so several procedures can be gathered into one set. A table name already present
        /// receives the new rows, appended or matched on a primary key if the table has one.
        /// </summary>
        private DataSet VDO3DatasetAddTable(DataSet theDataset, string strStoreName, string[,] strParams, string daTableName)
        {
            SqlConnection myConnection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["conn"].ToString());
            if (daTableName == "") { daTableName = "ZALNEZOWS"; }
            try { myConnection.Close(); } catch { };
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConnection;
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = strStoreName;

            for (int i = 0; i < strParams.GetLength(0); i++)
            {
                myCommand.Parameters.Add(new SqlParameter(strParams[i, 0], strParams[i, 1]));
            }

            SqlDataAdapter da = new SqlDataAdapter(myCommand);
            // As in the other helpers, Fill does not close the connection it found open, so the
            // finally block closes it.
            try { da.Fill(theDataset, daTableName); }
            finally { myConnection.Close(); }

            return theDataset;

        }

        #endregion
    }

}
