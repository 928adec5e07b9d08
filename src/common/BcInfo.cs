using System;
using System.IO;
using System.Security;
using System.Text;
using BCTP.Properties;

namespace BCTP.common
{
    /// <summary>
    /// 名刺情報クラス。1インスタンスが名刺1枚。
    /// </summary>
    public class BcInfo
    {
        /** 氏名 */
        public string name;
        /** 氏名フリガナ */
        public string namePro;
        /** 会社名 */
        public string company;
        /** 会社名フリガナ */
        public string companyPro;
        /** 部署 */
        public string department;
        /** 役職 */
        public string post;
        /** グループ */
        public string group;
        /** 郵便番号 */
        public string zipCode;
        /** 住所1 */
        public string address1;
        /** 住所2 */
        public string address2;
        /** 事業所 */
        public string businessPlace;
        /** 電話番号1 */
        public string tel1;
        /** 電話番号2 */
        public string tel2;
        /** 携帯電話番号 */
        public string tel3;
        /** メールアドレス */
        public string email;
        /** URL */
        public string url;
        /** メモ */
        public string memo;
        /** 更新日 */
        public string updateDate;
        /** 作成日 */
        public string createDate;
        /** 表面画像ファイルのパス */
        public string imageFilePath;
        /** 裏面画像ファイルのパス */
        public string imageFilePath2;

        /** XMLの要素名 (GetItems の順) */
        private static readonly string[] xmlTags = {
            "name", "namePro", "company", "companyPro", "department", "post", "group", "zipCode",
            "address1", "address2", "businessPlace", "tel1", "tel2", "tel3", "email", "url", "memo",
            "updateDate", "createDate", "image1", "image2" };

        /// <summary>
        /// 表面画像ファイルが存在するか
        /// </summary>
        public bool IsExistsImageFile()
        {
            return File.Exists(imageFilePath);
        }

        /// <summary>
        /// 項目を出力順に並べる。
        /// 氏名, 氏名フリガナ, 会社名, 会社名フリガナ, 部署, 役職, グループ, 郵便番号, 住所1, 住所2, 事業所,
        /// 電話番号1, 電話番号2, 携帯電話番号, メールアドレス, URL, メモ, 更新日, 作成日, 表面画像名, 裏面画像名
        /// </summary>
        /// <param name="image1">表面画像名 (拡張子なし)</param>
        /// <param name="image2">裏面画像名 (拡張子なし)。裏面画像ファイルがなければ空</param>
        private string[] GetItems(string image1, string image2)
        {
            return new string[] {
                name, namePro, company, companyPro, department, post, group, zipCode,
                address1, address2, businessPlace, tel1, tel2, tel3, email, url, memo,
                updateDate, createDate,
                image1 + Resources.BCImageExtension,
                File.Exists(imageFilePath2) ? image2 + Resources.BCImageExtension : "" };
        }

        /// <summary>
        /// ZIPに入れるCSVの1行を作成する。各値はダブルクォートで囲み、値の中のダブルクォートは二重にする。
        /// </summary>
        /// <param name="index">レコード番号 (画像名 0000.jpg と 0000_b.jpg の番号)</param>
        public string getCsvLine(int index)
        {
            StringBuilder line = new StringBuilder();
            foreach (string item in GetItems(String.Format("{0:D4}", index), String.Format("{0:D4}_b", index)))
            {
                if (line.Length > 0)
                {
                    line.Append(",");
                }
                line.Append("\"" + (item ?? "").Replace("\"", "\"\"") + "\"");
            }
            return line.ToString();
        }

        /// <summary>
        /// Android用XMLの1要素を作成する。
        /// </summary>
        /// <param name="index">レコード番号 (表面画像のID)</param>
        /// <param name="count">レコード件数 (裏面画像のIDは index + count)</param>
        public string getXmlLine(int index, int count)
        {
            string[] items = GetItems(String.Format("{0:D4}", index), String.Format("{0:D4}", index + count));
            StringBuilder line = new StringBuilder("<BC>");
            for (int item = 0; item < items.Length; item++)
            {
                line.Append("<" + xmlTags[item] + ">" + SecurityElement.Escape(items[item] ?? "") + "</" + xmlTags[item] + ">");
            }
            return line.Append("</BC>").ToString();
        }
    }
}
