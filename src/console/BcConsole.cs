/*
 * Runs the command-line mode: arguments name a CSV file and optionally an application name and
 * version, each CSV record becomes a BcInfo, and the list is handed to an FtpDialog shown as the
 * application's window, whose error code Start returns. Start calls ParseOptions, then
 * LoadCsvFile, which picks GetBcInfo or GetBcInfoYMFP10 from the n option. Problems are raised as
 * BcTransferException with a numeric code: 1xx for arguments, 3xx for missing files, 4xx for CSV
 * content, 5xx for layout or version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BCTP.common;
using BCTP.ftp;
using Microsoft.VisualBasic.FileIO;
using log4net;

namespace BCTP.console
{
    public class BcConsole
    {
        /// <summary>
        /// The logger is named after BcConsole through reflection on the current method.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region [private EnumForCSVItem]

        /// <summary>
        /// Values are column positions in the default CSV layout, not declaration order: department
        /// is column 13, mobile 14 and the second image path 15. The 16 members also fix the field
        /// count GetBcInfo demands.
        /// </summary>
        private enum BcItem
        {       //0スタート
            Name = 0,
            NamePro = 1,
            Company = 2,
            CompanyPro = 3,
            Department = 13,
            Post = 4,
            Address1 = 5,
            Address2 = 6,
            Tel1 = 7,
            Tel2 = 8,
            Mobile = 14,
            Email = 9,
            Url = 10,
            RegistDate = 11,
            ImageFilePath = 12,
            ImageFile2Path = 15
        }

        /// <summary>
        /// Members take positions 0 to 20 in declaration order, so inserting or moving a member
        /// shifts every later column; the 21 members are the field count GetBcInfoYMFP10 demands.
        /// </summary>
        private enum BcItemYMFP10
        {       //0スタート
            Name,
            NamePro,
            Company,
            CompanyPro,
            Department,
            Post,
            Group,
            ZipCode,
            Address1,
            Address2,
            BusinessPlace,
            Tel1,
            Tel2,
            Tel3,
            Email,
            Url,
            Memo,
            UpdateDate,
            CreatedDate,
            ImageFilePath1,
            ImageFilePath2

        }
        #endregion

        private string[] args;

        public BcConsole(string[] args)
        {
            //--<2011/02/17>-----------------------------------------
            CultureInfo jaCultureInfo = CultureInfo.GetCultureInfo("ja");
            CultureInfo jaJPCultureInfo = CultureInfo.GetCultureInfo("ja-JP");
            CultureInfo curCultureInfo = Thread.CurrentThread.CurrentUICulture;       // システムで使われている言語を取得する

            // Only ja-JP is replaced by the neutral ja culture; the culture checks in Util accept
            // both, and other cultures are left as they are.
            if (curCultureInfo.Equals(jaJPCultureInfo))
            {
                Thread.CurrentThread.CurrentUICulture = jaCultureInfo;
            }
            //--</2011/02/17>----------------------------------------
            this.args = args;
        }

        /// <summary>
        /// Any argument at all selects console mode; whether the arguments are valid is checked
        /// later in ParseOptions.
        /// </summary>
        public Boolean IsConsoleMode()
        {
            return !(this.args.Length == 0);
        }

        public int Start()
        {
            Hashtable options = ParseOptions();
            
            // Options absent from the command line read as null; File.Exists returns false for
            // null, so a missing -csv ends in error 300.
            String csvPath = (string)options["csv"];
            String appName = (string)options["n"];
            String version = (string)options["v"];
            List<BcInfo> workList;
            FtpDialog ftp = null;

            if (!System.IO.File.Exists(csvPath))
            {
                throw new BcTransferException(300, Properties.Resources.MessageCSVNotExist + "(" + csvPath + ")");
            }

            logger.Debug(Properties.Resources.MessageStartReadCsv);
            workList = this.LoadCsvFile(csvPath, appName, version);
            logger.Debug(Properties.Resources.MessageEndReadCsv);

            // A CSV with no records ends in error 400 before any window opens.
            if (workList.Count == 0)
            {
                throw new BcTransferException(400, Properties.Resources.MessageInvalidCsv);
            }

            logger.Info(Properties.Resources.MessageShowFtpDialog);
            
            // These must run before the first window is created, and so before FtpDialog is
            // constructed.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                ftp = new FtpDialog(workList); //初期化
                ftp.ShowInTaskbar = true;
                // Application.Run blocks until the dialog closes, so GetErrorCode reads the
                // outcome of the whole session.
                Application.Run(ftp);
                logger.Info(Properties.Resources.MessageEndFtpDialog);
                return ftp.GetErrorCode();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private Hashtable ParseOptions()
        {
            // Only 2 or 6 arguments pass, that is one or three flag and value pairs; since the
            // count is even, reading the value at the next index cannot run past the end. For
            // example -csv a.csv -n YMFP -v 10 yields three entries.
            if ((args.Length != 2) && (args.Length != 6))
            {
                throw new BcTransferException(100, Properties.Resources.MessageParameterError);
            }
            Hashtable options = new Hashtable();

            for (int argIndex = 0; argIndex < args.Length; argIndex++)
            {
                string curArg = args[argIndex];
                // The pre-increment consumes the value, so the loop's own increment moves on to
                // the next flag.
                string curValue = args[++argIndex];

                // Flags are case-sensitive; repeating one makes Hashtable.Add throw
                // ArgumentException rather than a BcTransferException.
                if ("-csv".Equals(curArg))
                {
                    options.Add("csv", curValue);	//CSV Path
                }
                else if ("-n".Equals(curArg))
                {
                    options.Add("n", curValue);	//App Name
                }
                else if ("-v".Equals(curArg))
                {
                    options.Add("v", curValue);	//Version
                }
                else
                {
                    throw new BcTransferException(101, Properties.Resources.MessageOption + " \"" + curArg + " \"" + Properties.Resources.MessageNotFound);
                }
            }
            return options;
        }

        private List<BcInfo> LoadCsvFile(string path, string appName, string version)
        {
            List<BcInfo> resultList = new List<BcInfo>();
            TextFieldParser parser = new TextFieldParser(path, System.Text.Encoding.GetEncoding("Shift_JIS"));

            try
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new string[] { "," };
                parser.HasFieldsEnclosedInQuotes = true;
                parser.TrimWhiteSpace = true;

                int recordNo = 1;
                while (!parser.EndOfData)
                {
                    // The limit is checked before each read, so exactly the configured maximum
                    // number of records loads and one more raises 401; with a limit of 100, the
                    // 101st record fails.
                    if (recordNo > Properties.Settings.Default.MaxTransferCountToiPhone)
                    {
                        throw new BcTransferException(401, Properties.Resources.MessageBeyondLimit + "(" + Properties.Resources.MessageLimitation + Properties.Settings.Default.MaxTransferCountToiPhone + ")");
                    }

                    parser.TrimWhiteSpace = true;

                    String[] records = parser.ReadFields();

                    BcInfo workBcInfo;

                    try
                    {
                        // A null n option selects the default layout; "YMFP" in any letter case
                        // needs a v value that parses as a number of at least 10, else 501, and
                        // any other name gives 500. For example v "9.5" fails and "10" passes.
                        if (appName == null)
                        {
                            workBcInfo = this.GetBcInfo(records);
                        }
                        else if (appName.ToUpper().Equals("YMFP"))
                        {
                            float versionValue;
                            Boolean resultFlg = float.TryParse(version, out versionValue);
                            if (!resultFlg || versionValue < 10.0)
                            {
                                throw new BcTransferException(501, Properties.Resources.MessageVersionError);

                            }
                            workBcInfo = this.GetBcInfoYMFP10(records);
                        }
                        else
                        {
                            throw new BcTransferException(500, Properties.Resources.MessageProgramError);
                        }
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        // Only a field-count mismatch is turned into 402 with the 1-based record
                        // number; the 500 and 501 exceptions pass through this catch unchanged.
                        throw new BcTransferException(402, Properties.Resources.MessageCsvFormatError + "(" + recordNo + Properties.Resources.MessageRowNo + ")", ex);
                    }

                    // The image check runs for each record, so one missing image rejects the whole
                    // file with 301, reporting imageFilePath.
                    if (!workBcInfo.IsExistsImageFile())
                    {
                        throw new BcTransferException(301, Properties.Resources.MessageImageNotFound + "(" + recordNo + Properties.Resources.MessageRowNo + ":" + workBcInfo.imageFilePath + ")");
                    }

                    resultList.Add(workBcInfo);
                    // recordNo advances only after a record is accepted, so it names the failing
                    // record in messages and counts records for the limit.
                    recordNo++;
                }
            }
            finally
            {
                // The parser is closed whether loading ends normally or through any of the
                // exceptions above.
                if (parser != null)
                    parser.Close();
            }
            return resultList;
        }

        private BcInfo GetBcInfo(string[] record)
        {
            // The count check runs before any indexing, so a row with too few or too many fields
            // throws IndexOutOfRangeException, which LoadCsvFile turns into 402. Fields this
            // layout lacks, such as group and zipCode, are not set here.
            if (record.Length != Enum.GetValues(typeof(BcItem)).Length)
            {
                throw new IndexOutOfRangeException(Properties.Resources.MessageAmountError);
            }
            BcInfo workBcInfo = new BcInfo();

            // 2015/08/26 FIX CSVChange修正	仕様通りCSVの値を格納
            workBcInfo.name = record[(int)BcItem.Name];
            workBcInfo.namePro = record[(int)BcItem.NamePro];

            workBcInfo.company = record[(int)BcItem.Company];
            workBcInfo.companyPro = record[(int)BcItem.CompanyPro];

            workBcInfo.department = record[(int)BcItem.Department];
            workBcInfo.post = record[(int)BcItem.Post];
            workBcInfo.address1 = record[(int)BcItem.Address1];
            workBcInfo.address2 = record[(int)BcItem.Address2];
            workBcInfo.tel1 = record[(int)BcItem.Tel1];
            workBcInfo.tel2 = record[(int)BcItem.Tel2];
            workBcInfo.tel3 = record[(int)BcItem.Mobile];
            workBcInfo.email = record[(int)BcItem.Email];
            workBcInfo.url = record[(int)BcItem.Url];
            workBcInfo.updateDate = record[(int)BcItem.RegistDate];
            workBcInfo.imageFilePath = record[(int)BcItem.ImageFilePath];
            workBcInfo.imageFilePath2 = record[(int)BcItem.ImageFile2Path];
            return workBcInfo;
        }

        private BcInfo GetBcInfoYMFP10(string[] record)
        {
            // This layout has 21 fields and also fills group, zipCode, businessPlace, memo and
            // createDate; a wrong count throws for LoadCsvFile to report as 402.
            if (record.Length != Enum.GetValues(typeof(BcItemYMFP10)).Length)
            {
                throw new IndexOutOfRangeException(Properties.Resources.MessageAmountError);
            }
            BcInfo workBcInfo = new BcInfo();

            // 2015/08/26 FIX CSVChange修正	仕様通りCSVの値を格納
            workBcInfo.name = record[(int)BcItemYMFP10.Name];
            workBcInfo.namePro = record[(int)BcItemYMFP10.NamePro];

            workBcInfo.company = record[(int)BcItemYMFP10.Company];
            workBcInfo.companyPro = record[(int)BcItemYMFP10.CompanyPro];

            workBcInfo.department = record[(int)BcItemYMFP10.Department];
            workBcInfo.post = record[(int)BcItemYMFP10.Post];
            workBcInfo.group = record[(int)BcItemYMFP10.Group];
            workBcInfo.zipCode = record[(int)BcItemYMFP10.ZipCode];
            workBcInfo.address1 = record[(int)BcItemYMFP10.Address1];
            workBcInfo.address2 = record[(int)BcItemYMFP10.Address2];
            workBcInfo.businessPlace = record[(int)BcItemYMFP10.BusinessPlace];
            workBcInfo.tel1 = record[(int)BcItemYMFP10.Tel1];
            workBcInfo.tel2 = record[(int)BcItemYMFP10.Tel2];
            workBcInfo.tel3 = record[(int)BcItemYMFP10.Tel3];
            workBcInfo.email = record[(int)BcItemYMFP10.Email];
            workBcInfo.url = record[(int)BcItemYMFP10.Url];
            workBcInfo.memo = record[(int)BcItemYMFP10.Memo];
            workBcInfo.updateDate = record[(int)BcItemYMFP10.UpdateDate];
            workBcInfo.createDate = record[(int)BcItemYMFP10.CreatedDate];
            workBcInfo.imageFilePath = record[(int)BcItemYMFP10.ImageFilePath1];
            workBcInfo.imageFilePath2 = record[(int)BcItemYMFP10.ImageFilePath2];
            return workBcInfo;
        }
    }
}
