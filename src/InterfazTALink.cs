/*
 * Sends each sale to the TA-Link component and, when that call yields no result, saves the sale as
 * an XML file for a retry at the cash-register close. ReportarVenta builds a FacturaTALink from
 * the invoice and hands it to ProcesarTALink. ProcesarTALink reads the configuration file named in
 * the parameters, sets up a fresh TAPunto, loads the amounts and payments, calls it, and releases
 * it. ReportarCierreCaja reads every saved file back, sends it again, and deletes the file once
 * the call returns a result. The configuration and the component sit in instance fields that each
 * call to ProcesarTALink replaces.
 */
using System;
using System.IO;
using MileLio.Commons.Utils;
using MileLio.Commons.Interfaces;
using System.Collections.Generic;
using MileLio.Commons.Exceptions;
using System.Data.Common;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using MileLio.Commons.Properties;
using TAPuntoICliente;

namespace TA_Link
{
    public class InterfazTALink : IShopping, IExtension
    {

        /// <summary>
        /// Start of the retry file names. The name used is this prefix, then an underscore, then
        /// the invoice Referencia, which gives "Factura__" followed by the reference.
        /// ReportarCierreCaja looks for these files with the "Factura_*.*" pattern.
        /// </summary>
        private const string FileNamePrefix = "Factura_";
        /// <summary>
        /// Holds the values read by the most recent InicializarComponente. ProcesarTALink takes
        /// Rubro from here after initialization.
        /// </summary>
        private Config configuracion;
        /// <summary>
        /// Holds the component built for the call in progress. It is created again for each invoice
        /// and released in ProcesarTALink's finally block.
        /// </summary>
        private TAPuntoICliente.TAPunto ComponenteTA;

        #region IShopping Members

        public string CodeName { get { return ParametrosValues.EXEC_PROG_AFTER_FACTURA_TALINK; } }

        /// <summary>
        /// Always true, whatever the invoice or its result.
        /// </summary>
        public bool ImprimirResultadoEnFactura
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the Intervencion value from TA-Link when the call succeeds. When ProcesarTALink
        /// returns null or whitespace, the invoice is written to the retry folder and null is
        /// returned. A BusinessException passes through unchanged, and any other exception is
        /// wrapped with the invoice reference.
        /// </summary>
        public string ReportarVenta(IFactura factura, bool isRollbackFactura, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection)
        {
            try
            {
                LogHelper.LogInterfaceMessage(StringUtils.FormatString("----------------------- Reportar Venta: TA-Link - Factura {0} ---------------", factura.SerieYNroInterno));
                // The invoice is converted before any call so that the same object can be
                // serialized if the call fails.
                FacturaTALink fact = CreateFacturaTALink(factura, parameters, listaMapeos);

                string result = ProcesarTALink(fact, parameters, listaMapeos, sqlConnection);
                if (StringUtils.IsNullOrWhiteSpace(result))
                {
                    // The folder is not fetched until the first failed call, so it is not created
                    // on the success path.
                    string path = GetTALinkFilesFolder();
                    LogHelper.LogInterfaceMessage(StringUtils.FormatString("Fallo Procesar TA-Link. Guardando Factura {0} para procesar en Cierre de caja en {1}", factura.SerieYNroInterno, path));
                    string filename = Path.Combine(path, StringUtils.FormatString("{0}_{1}", FileNamePrefix, factura.Referencia));
                    SerializeObject(fact, filename);
                    // devolvemos la respuesta como NULL para que no salga la advertencia en la pantalla.
                    return null;
                }
                return result;
            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException(StringUtils.FormatString("Ocurrió un error al enviar la Factura {0} por TA-LINK", factura.Referencia), ex); }
        }

        /// <summary>
        /// Always returns an empty string, because result is never reassigned. Files whose call
        /// again yields a blank result stay in the folder for the next close. Any exception,
        /// including an unreadable file, ends the loop and is thrown as a BusinessException without
        /// its inner exception. Files already handled by then stay deleted.
        /// </summary>
        public string ReportarCierreCaja(IArqueoCaja arqueo, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection)
        {
            string result = string.Empty;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(GetTALinkFilesFolder());
                // The log lines below appear only when at least one file is pending.
                FileInfo[] files = dir.GetFiles("Factura_*.*");

                if (files.Any())
                {
                    LogHelper.LogInterfaceMessage(StringUtils.FormatString("***********  Iniciando reporte TA-LINK de Facturas con Error por Cierre de caja ref. {0}. *********", arqueo.ID));
                    LogHelper.LogInterfaceMessage(StringUtils.FormatString("Se procesaran {0} facturas.", files.Length));
                }
                foreach (FileInfo file in files)
                {
                    // DeSerializeObject throws on bad XML rather than returning null, so one
                    // damaged file stops the whole pass.
                    FacturaTALink fact = DeSerializeObject<FacturaTALink>(file.FullName);
                    if (fact != null)
                    {
                        // Each retry goes through ProcesarTALink, which takes a new sequence
                        // number every time, so a resent invoice does not keep its first number.
                        string res = ProcesarTALink(fact, parameters, listaMapeos, sqlConnection);
                        if (!string.IsNullOrWhiteSpace(res))
                            File.Delete(file.FullName);
                    }
                }
            }
            catch (Exception)
            {
                throw new BusinessException("Ocurrió un error al procesar las FacturaTALink pendientes.");
            }
            return result;
        }

        /// <summary>
        /// Always returns null without contacting TA-Link, so annulments and returns made by form
        /// are not reported here.
        /// </summary>
        public string ReportarAnulacionFormulario(string serie, long numero, CondicionIVA condIVa, bool esDevolucion, DateTime fechaAnulacion, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection)
        {
            return null;
        }

        /// <summary>
        /// Replaces ComponenteTA with a new TAPunto and configures it for this call. It must run
        /// before any amount or payment is set on the component. Any exception, including those
        /// from reading the configuration, is rethrown as a BusinessException whose text is
        /// followed directly by the inner message.
        /// </summary>
        private void InicializarComponente(List<IMapeoCodigosSistema> listaMapeos, string rutaArchivoConfiguracion)
        {
            try
            {
                ComponenteTA = new TAPunto();
                ComponenteTA.Componente = true;
                ComponenteTA.ComProcesa = TAPunto.COMP_PROCESA.CLIENTE;
                // Leer archivo de configuracion
                configuracion = LeerArchivoConfiguracion(rutaArchivoConfiguracion);

                if (configuracion == null)
                    throw new BusinessException("Ocurrió un error al leer el archivo de configuración.");

                // NroLocal is copied even when it is null, because LeerArchivoConfiguracion does
                // not require it.
                ComponenteTA.Empresa = configuracion.Empresa;
                ComponenteTA.Caja = configuracion.Caja;
                ComponenteTA.Deposito = configuracion.Deposito;
                ComponenteTA.DireccionIP = configuracion.DireccionIP;
                ComponenteTA.NroLocal = configuracion.NroLocal;

                // Turns off the component's own configuration screen and printing, so no receipt
                // comes from the component.
                ComponenteTA.HabConfig = false;
                ComponenteTA.Imprime = false;
                ComponenteTA.TipoImpDestino = TAPunto.TIPO_IMP_DESTINO.NULO; // El comprobante TA-Link se imprime por la aplicacion
                ComponenteTA.TipoImpresora = TAPunto.TIPO_IMPRESORA.A3;
                ComponenteTA.ModeloImpresora = TAPunto.MODELO_IMPRESORA.FACTURA_REDUCIDA;
                ComponenteTA.ApWEB = false;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un error al tratar de inicializar el componente TALink." + ex.Message);
            }
        }

        /// <summary>
        /// Reads plain KEY=VALUE lines. Blank lines and lines starting with "#" are skipped. Keys
        /// are compared case-sensitively, unknown keys are ignored, and a repeated key keeps its
        /// last value. The method throws if the file is missing or if EMPRESA, CAJA, DEPOSITO or
        /// DIRECCION_IP ends up blank. RUBRO and NROLOCAL are optional.
        /// </summary>
        private Config LeerArchivoConfiguracion(string filename)
        {
            if (!File.Exists(filename))
                throw new BusinessException(StringUtils.FormatString("No existe el archivo de configuración '{0}'.", filename));

            Config result = null;
            try
            {
                String[] lines = File.ReadAllLines(filename);
                result = new Config();
                foreach (string line in lines)
                {
                    if (StringUtils.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    // The line is split at the first "=". For "DIRECCION_IP = a=b", the key is
                    // "DIRECCION_IP" and the value is "a=b". A line with no "=" gets index -1, so
                    // Substring throws, and the catch below turns that into a BusinessException.
                    string key = line.Substring(0, line.IndexOf("=")).Trim();
                    string value = line.Substring(line.IndexOf("=") + 1).Trim();

                    switch (key)
                    {
                        case "EMPRESA": result.Empresa = value; break;
                        case "CAJA": result.Caja = value; break;
                        case "DEPOSITO": result.Deposito = value; break;
                        case "DIRECCION_IP": result.DireccionIP = value; break;
                        case "RUBRO": result.Rubro = value; break;
                        case "NROLOCAL": result.NroLocal = value; break;
                        default: break;
                    }
                }

                // These checks throw inside the try block, so the catch wraps them again, adding
                // the file name and the original message.
                if (StringUtils.IsNullOrWhiteSpace(result.Empresa))
                    throw new BusinessException("No se configuró el parámetro 'EMPRESA' en el archivo de configuración de TALink.");
                if (StringUtils.IsNullOrWhiteSpace(result.Caja))
                    throw new BusinessException("No se configuró el parámetro 'CAJA' en el archivo de configuración de TALink.");
                if (StringUtils.IsNullOrWhiteSpace(result.Deposito))
                    throw new BusinessException("No se configuró el parámetro 'DEPOSITO' en el archivo de configuración de TALink.");
                if (StringUtils.IsNullOrWhiteSpace(result.DireccionIP))
                    throw new BusinessException("No se configuró el parámetro 'DIRECCION_IP' en el archivo de configuración de TALink.");

                return result;
            }
            catch (Exception ex)
            {
                throw new BusinessException(StringUtils.FormatString("Ocurrió un error al leer el archivo de configuración '{0}'.", filename) + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Turns a payment type into a TA-Link payment code. Cash always becomes "00". Any type
        /// other than cash or credit card becomes "17". For credit cards, an entry in listaMapeos
        /// whose CodigoMileLio equals the card code wins. If there is none, the fixed table below
        /// is used, and any code not in the table becomes "90".
        /// </summary>
        private string ConvertFormaPago(TipoMPago tipoMPago, string TarjetaCreditoCodigo, List<IMapeoCodigosSistema> listaMapeos)
        {
            string result = "";
            IMapeoCodigosSistema mapeoCodigo;

            try
            {
                if (tipoMPago == TipoMPago.EFECTIVO)
                {
                    result = "00";
                }
                else if (tipoMPago == TipoMPago.TARJETACREDITO)
                {
                    // The first matching mapping is used. With no mapping, card code "3" goes to
                    // "36" through the table.
                    mapeoCodigo = listaMapeos.Where(x => x.CodigoMileLio.Equals(TarjetaCreditoCodigo)).FirstOrDefault();
                    if (mapeoCodigo != null)
                        result = mapeoCodigo.CodigoExterno;
                    else
                    {
                        switch (TarjetaCreditoCodigo)
                        {
                            case "6": result = "20"; break;
                            case "12": result = "23"; break;
                            case "14": result = "24"; break;
                            case "15": result = "25"; break;
                            case "5": result = "26"; break;
                            case "9": result = "27"; break;
                            case "3": result = "36"; break;
                            case "4": result = "37"; break;
                            case "2": result = "45"; break;
                            case "1": result = "53"; break;
                            case "8": result = "60"; break;
                            // Codes ending in "(D)" are separate keys, so "8(D)" maps to "93"
                            // while "8" maps to "60". Both "17(D)" and "6(D)" map to "91".
                            case "17(D)": result = "91"; break;
                            case "8(D)": result = "93"; break;
                            case "2(D)": result = "92"; break;
                            case "6(D)": result = "91"; break;
                            default: result = "90"; break;
                        }
                    }
                }
                else
                {
                    result = "17"; // SE ASUME QUE CUALQUIER OTRO SE CONSIDERA COMO CHEQUE.
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Reads the TALINK_SECUENCIAL counter from the database configuration, adds one, stores it
        /// back, and returns it. The counter is created with "0" the first time, so the first
        /// number returned is 1. A stored "41" gives 42. A stored 999999999 resets to 0 and returns
        /// 1, so the value never passes nine digits. A value that is not a number makes int.Parse
        /// throw.
        /// </summary>
        private int GetNextSecuencial(DbConnection connection)
        {
            string secuencialStr = ApplicationHelper.GetConfigDB("TALINK_SECUENCIAL", connection);
            if (secuencialStr == null)
            {
                ApplicationHelper.InsertNewConfigDB("TALINK_SECUENCIAL", "0", connection);
                secuencialStr = "0";
            }
            int result = int.Parse(secuencialStr);
            if (result == 999999999)
                result = 0;
            result = result + 1;
            ApplicationHelper.UpdateConfigDB("TALINK_SECUENCIAL", result.ToString(), connection);

            return result;
        }

        /// <summary>
        /// Copies the invoice header into a FacturaTALink. A return document gets type "03" and
        /// anything else gets "01". The amount without taxes is the total including tax minus the
        /// taxes: 122 with 22 of tax gives 100, and TotalRubro gets the same value. Hora is the
        /// document time in 24-hour form, for example "17:05:09". Rubro is left empty here and is
        /// filled in by ProcesarTALink.
        /// </summary>
        private FacturaTALink CreateFacturaTALink(IFactura factura, string parameters, List<IMapeoCodigosSistema> listaMapeos)
        {
            FacturaTALink result = new FacturaTALink
            {
                TipoDocumento = factura.TipoDocumentoEsDevolucion ? "03" : "01",
                SerieFactura = factura.SerieInterna,
                NumeroFactura = factura.NumeroInterno.ToString(),
                MontoSinImpuestos = factura.TotalFinalIVAIncl - factura.TotalImpuestos,
                MontoImpuesto = factura.TotalImpuestos,
                UsuarioCI = factura.IDVendedor.ToString(),
                Fecha = factura.FechaDocumento,
                Hora = factura.FechaDocumento.ToString("HH:mm:ss"),
                TotalRubro = (factura.TotalFinalIVAIncl - factura.TotalImpuestos)
            };

            // Payments that share all six keys are merged, so two cash payments in the same
            // currency become one entry with their total.
            var pagos = factura.IFacturaMediosPagoSinVales.GroupBy(x => new { TarjetaCreditoCuotas = x.TarjetaCreditoCuotas, 
                                                                              TipoMPago = x.TipoMPago, 
                                                                              TipoMedioPagoCodigo = x.TipoMedioPagoCodigo, 
                                                                              TarjetaCreditoCodigo = x.TarjetaCreditoCodigo, 
                                                                              TarjetaCreditoEsDebito = x.TarjetaCreditoEsDebito,
                                                                              MonedaCodigo = x.MonedaCodigo });
            // Pagos stays null when there are no payments, and ProcesarTALink checks for that.
            if (pagos.Any())
                result.Pagos = new List<FacturaTALinkMedioPago>();
            foreach (var pago in pagos)
            {
                FacturaTALinkMedioPago item = new FacturaTALinkMedioPago();
                item.FormaPago = ConvertFormaPago(pago.Key.TipoMPago, pago.Key.TarjetaCreditoCodigo, listaMapeos);
                // Each amount is converted into the invoice's currency. A payment of 10 at a rate
                // of 40, on an invoice whose rate is 1, adds 400.
                item.Monto = pago.SumIfAny(x => x.Monto * x.ValorCotizacion / factura.ValorCotizacion);
                result.Pagos.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Runs one TA-Link call for an invoice that is already built. It returns Intervencion
        /// whenever the component's ProcesarTALink returns true, even if the sale is not approved.
        /// It returns null when the component returns false. The component is released in every
        /// case, and a failure to release it becomes a BusinessException.
        /// </summary>
        private string ProcesarTALink(FacturaTALink facturaTALink, string parameters, List<IMapeoCodigosSistema> listaMapeos, DbConnection sqlConnection)
        {
            if (facturaTALink == null)
                throw new BusinessException("El Objeto FacturaTALink no fue cargado correctamente");

            // All whitespace is removed before splitting, so spaces inside the configured path are
            // dropped too. "RutaConfig = C:\x.txt ;" becomes "RutaConfig=C:\x.txt". Each entry
            // must carry one of the three accepted keys, or the method throws. If more than one
            // entry gives a path, the last one is used.
            parameters = MileLio.Commons.Utils.StringUtils.RemoveAllWhiteSpace(parameters);
            string[] strParams = parameters.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            String rutaConfiguracionFile = "";
            // Se lee la ruta del archivo de configuracion
            foreach (string param in strParams)
            {
                if (param.Contains("RutaConfiuracion="))
                    rutaConfiguracionFile = param.Replace("RutaConfiuracion=", "");
                else if (param.Contains("RutaConfiguracion="))
                    rutaConfiguracionFile = param.Replace("RutaConfiguracion=", "");
                else if (param.Contains("RutaConfig="))
                    rutaConfiguracionFile = param.Replace("RutaConfig=", "");
                else
                    throw new BusinessException(StringUtils.FormatString("Ocurrió un error al procesar el siguiente parámetro {0}", param));
            }
            if (StringUtils.IsNullOrWhiteSpace(rutaConfiguracionFile))
                throw new BusinessException("No se definió el parámetro de configuración. En los parámetros del sistema ingrese en \"Parámetros de ejecución luego de cada factura\"  la ruta del archivo de configuración. Ej: \"RutaConfiguracion=C:\\MileLio_Files\\ConfigTA-LINK.txt\"");

            try
            {
                // Se Inicializa los parametros del Componente
                InicializarComponente(listaMapeos, rutaConfiguracionFile);

                // Rubro comes from the configuration in force at call time, including for invoices
                // retried from saved files.
                facturaTALink.Rubro = configuracion.Rubro;

                ComponenteTA.RubroMonto(facturaTALink.Rubro, facturaTALink.TotalRubro);
                ComponenteTA.Monto = facturaTALink.MontoSinImpuestos;
                ComponenteTA.MontoImp = facturaTALink.MontoImpuesto;
                // The currency is fixed here. Amounts in other currencies were already converted
                // in CreateFacturaTALink.
                ComponenteTA.Moneda = TAPunto.TIPO_MONEDA.PESOS_URUGUAYOS;
                ComponenteTA.Fecha = facturaTALink.Fecha;
                ComponenteTA.Hora = facturaTALink.Hora;
                ComponenteTA.NroFactura(facturaTALink.SerieFactura, facturaTALink.NumeroFactura);
                ComponenteTA.TipoDocumento = facturaTALink.TipoDocumento;
                // A sequence number is used up before the call, even if the call then fails.
                ComponenteTA.Secuencia = GetNextSecuencial(sqlConnection);
                ComponenteTA.UsuarioCI = facturaTALink.UsuarioCI;

                if (facturaTALink.Pagos != null)
                {
                    foreach (FacturaTALinkMedioPago Item in facturaTALink.Pagos)
                        ComponenteTA.FormaPagoMonto(Item.FormaPago, Item.Monto);
                }

                LogHelper.LogInterfaceMessage(StringUtils.FormatString("Incovando a TA-Link Factura {0}-{1}", facturaTALink.SerieFactura, facturaTALink.NumeroFactura));
                if (ComponenteTA.ProcesarTALink())
                {
                    string Intervencion = ComponenteTA.Intervencion;
                    int TransPunto = ComponenteTA.TransPunto;
                    String Autorizacion = ComponenteTA.Autorizacion;
                    String Respuesta = ComponenteTA.Respuesta;

                    // A rejected sale is only logged. Its Intervencion is still returned, so
                    // ReportarVenta does not save it for a retry.
                    if (!ComponenteTA.Aprobado)
                    {
                        LogHelper.LogInterfaceMessage(StringUtils.FormatString("*!*!*!*!*!*! Comprobante {0} FECHA {1} NO AUTORIZADO. Intervencion: {2}. Respuesta: {3}",
                        facturaTALink.SerieFactura + "-" + facturaTALink.NumeroFactura, facturaTALink.Fecha.ToString("dd/MM/yy"), Intervencion, Respuesta));
                    }
                    else
                    {
                        LogHelper.LogInterfaceMessage(StringUtils.FormatString("-OK- Comprobante {0} FECHA {1} Autorizado. Intervencion: {2} | Autorizacion: {3}. Respuesta: {4}",
                        facturaTALink.SerieFactura + "-" + facturaTALink.NumeroFactura, facturaTALink.Fecha.ToString("dd/MM/yy"), Intervencion, Autorizacion, Respuesta));
                    }
                    return Intervencion;
                }
                else
                {
                    LogHelper.LogInterfaceMessage(StringUtils.FormatString("*!*!*!*!*!*! ERROR EN EL LLAMADO A TA-LINK. ProcesarTALink retorno FALSE. Comprobante {0} FECHA {1}. Respuesta: {2}",
                        facturaTALink.SerieFactura + "-" + facturaTALink.NumeroFactura, facturaTALink.Fecha.ToString("dd/MM/yy"), ComponenteTA.Respuesta));
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                try
                {
                    if (ComponenteTA != null)
                        // Se libera el componente de TaLink
                        ComponenteTA.Liberar();
                }
                catch (Exception)
                {
                    throw new BusinessException("Ocurrió un error al liberar el componente TALink.");
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the TALink_Files subfolder of the fixed root folder, creating both folders when
        /// they are missing. It returns null when access is denied. Other I/O errors are not caught
        /// here.
        /// </summary>
        private string GetTALinkFilesFolder()
        {
            try
            {
                string path = @"C:\MileLio_Files";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Reading the ACL throws UnauthorizedAccessException when access is denied, which
                // leads to the null return below. Other platforms have no ACL to read.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    Directory.GetAccessControl(path); // solo para asegurarnos de que tenemos acceso total a todas las carpetas.
                }

                string except_path = Path.Combine(path, @"TALink_Files");
                if (!Directory.Exists(except_path))
                    Directory.CreateDirectory(except_path);

                return except_path;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the object as XML to fileName and replaces any existing file. A null object
        /// writes nothing. The data passes through an XmlDocument before it is saved. Any failure
        /// is thrown as a BusinessException without the inner exception.
        /// </summary>
        public void SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null) { return; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // The serializer is built from the object's runtime type. For FacturaTALink, that
                // means its public read/write properties are written.
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    xmlDocument.Save(fileName);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                throw new BusinessException("Ocurrió un error al Serializar.");
            }
        }

        //We want to operate in generics so that we can reuse this with
        //any object that uses XML serialization. 
        public T DeSerializeObject<T>(string fileName)
        {
            // A null or empty name returns the default value, which is null for FacturaTALink, and
            // ReportarCierreCaja skips it.
            if (string.IsNullOrEmpty(fileName)) { return default(T); }

            T objectOut = default(T);

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // External entity and DTD resolution is disabled both when loading the document
                // and when deserializing it. The file is read as a path, not as a URL, since a URL
                // turns the backslash of the retry folder's name into a slash outside Windows.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(File.ReadAllText(fileName));
                // The loaded document is serialized back to text and parsed a second time by the
                // XmlSerializer.
                string xmlString = xmlDocument.OuterXml;

                using (StringReader read = new StringReader(xmlString))
                {
                    Type outType = typeof(T);

                    XmlSerializer serializer = new XmlSerializer(outType);
                    using (XmlTextReader reader = new XmlTextReader(read))
                    {
                        reader.XmlResolver = null;
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }

                    read.Close();
                }
            }
            catch (Exception)
            {
                // Any read or parse error becomes this BusinessException without its inner
                // exception.
                throw new BusinessException("Ocurrió un error al Des-Serializar.");
            }
            return objectOut;
        }
    }

    /// <summary>
    /// Holds the values that LeerArchivoConfiguracion reads from the KEY=VALUE file. Empresa, Caja,
    /// Deposito and DireccionIP are checked for blanks before a Config is returned. Rubro and
    /// NroLocal may stay null.
    /// </summary>
    public class Config
    {
        private string _Empresa;

        private string _Caja;

        private string _Deposito;

        private string _DireccionIP;
        private string _Rubro;
        private string _NroLocal;

        public Config() { }

        public string Empresa
        {
            get { return this._Empresa; }
            set { this._Empresa = value; }
        }

        public string Caja
        {
            get { return this._Caja; }
            set { this._Caja = value; }
        }

        public string Deposito
        {
            get { return this._Deposito; }
            set { this._Deposito = value; }
        }

        public string DireccionIP
        {
            get { return this._DireccionIP; }
            set { this._DireccionIP = value; }
        }

        public string Rubro
        {
            get { return this._Rubro; }
            set { this._Rubro = value; }
        }

        public string NroLocal
        {
            get { return this._NroLocal; }
            set { this._NroLocal = value; }
        }
    }

    /// <summary>
    /// The invoice data sent to TA-Link, stored as an XML retry file through XmlSerializer. That
    /// serializer uses the public parameterless constructor and the public read/write properties,
    /// so a new property needs both a getter and a setter to survive a save and reload. Pagos may
    /// be null when the invoice has no payments.
    /// </summary>
    [Serializable]
    public class FacturaTALink
    {
        private string _TipoDocumento;
        private string _SerieFactura;
        private string _NumeroFactura;

        /// <summary>
        /// The total including tax minus the taxes. It is sent to the component as Monto.
        /// </summary>
        private decimal _MontoSinImpuestos;

        private decimal _MontoImpuesto;
        private List<FacturaTALinkMedioPago> _Pagos;

        private string _Rubro;
        /// <summary>
        /// Given the same value as MontoSinImpuestos in CreateFacturaTALink. It is sent to the
        /// component together with Rubro through RubroMonto.
        /// </summary>
        private decimal _TotalRubro;
        private string _UsuarioCI;
        private DateTime _Fecha;
        /// <summary>
        /// The document time kept as text in "HH:mm:ss" form. Fecha keeps the full date and time
        /// separately.
        /// </summary>
        private string _Hora;

        public string TipoDocumento { get { return _TipoDocumento; } set { _TipoDocumento = value; } }

        public string SerieFactura { get { return _SerieFactura; } set { _SerieFactura = value; } }

        public string NumeroFactura { get { return _NumeroFactura; } set { _NumeroFactura = value; } }

        public decimal MontoSinImpuestos { get { return _MontoSinImpuestos; } set { _MontoSinImpuestos = value; } }

        public decimal MontoImpuesto { get { return _MontoImpuesto; } set { _MontoImpuesto = value; } }

        public List<FacturaTALinkMedioPago> Pagos { get { return _Pagos; } set { _Pagos = value; } }

        public string Rubro { get { return _Rubro; } set { _Rubro = value; } }

        public decimal TotalRubro { get { return _TotalRubro; } set { _TotalRubro = value; } }

        public string UsuarioCI { get { return _UsuarioCI; } set { _UsuarioCI = value; } }

        public DateTime Fecha { get { return _Fecha; } set { _Fecha = value; } }

        public string Hora { get { return _Hora; } set { _Hora = value; } }
    }
}
