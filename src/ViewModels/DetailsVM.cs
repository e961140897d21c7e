/*
 * Holds what a details view shows for one file or folder, plus a status code and a message. Most
 * properties store their value as given and raise no change notifications. Two setters also fill
 * other properties: Details_Size builds the Details_Size_Display text in KB, MB or GB, and
 * Details_Type makes FolderVis visible for a folder.
 */
using System;
using System.Windows;

namespace valrarex.ViewModels
{
    /// <summary>
    /// 文件详细信息界面
    /// </summary>
    public class DetailsVM
    {
        /// <summary>
        /// 返回码状态
        /// </summary>
        public string Status_Code { set; get; }
        ///<summary>
        ///消息体（根据code模板填充,比如code为200时候，message为文件保存的地址）
        ///</summary>
        public string Message { set; get; }

        private string details_Ico;
        /// <summary>
        /// 文件图标
        /// </summary>
        public string Details_Ico { get => details_Ico; set => details_Ico = value; }

        private string details_Name;
        /// <summary>
        /// 文件名称
        /// </summary>
        public string Details_Name { get => details_Name; set => details_Name = value; }
        /// <summary>
        /// 文件大小
        /// </summary>
        private long details_Size;
        /// <summary>
        /// Sizes from 1 to 1023 bytes show as 1KB. Other sizes use the largest unit they exceed,
        /// with decimal division so fractions are kept: MB and GB round to two places, KB to a
        /// whole number. Examples: 1536 bytes gives 1.5, which rounds to even as 2KB; exactly
        /// 1048576 bytes is not above 1 MB, so it shows 1024KB; 1572864 bytes gives 1.5MB. Zero or
        /// negative sizes take the KB branch, so 0 shows as 0KB.
        /// </summary>
        public long Details_Size { get => details_Size; set {
                details_Size = value;
                if(details_Size>0&&details_Size<1024)
                {
                    Details_Size_Display = "1KB";
                }
                else
                {
                    Details_Size_Display = details_Size > 1024 * 1024 * 1024 * 1.0 ? Math.Round(details_Size / ((Decimal)1024 * 1024 * 1024), 2) + "GB" : details_Size > 1024 * 1024 * 1.0 ? Math.Round(details_Size / ((Decimal)1024 * 1024), 2) + "MB" : Math.Round(details_Size / ((Decimal)1024)) + "KB";
                }
               
            } }
        private string details_Size_Display;
        /// <summary>
        /// 转换后的文件大小
        /// </summary>
        public string Details_Size_Display { get => details_Size_Display; set => details_Size_Display = value; }

        private string details_Type;
        /// <summary>
        /// 文件类型
        /// </summary>
        public string Details_Type
        {
            get => details_Type;
            set
            {
                details_Type = value;

                // Only 文件夹 changes FolderVis, and only to Visible. It starts Hidden, and any later
                // type leaves it unchanged.
                if(details_Type == "文件夹")
                {
                    FolderVis = Visibility.Visible;
                }

            }

        }
        /// <summary>
        /// 决定文件夹信息 的显示
        /// </summary>
        private Visibility folderVis = Visibility.Hidden;
        public Visibility FolderVis { get => folderVis; set => folderVis = value; }

        /// <summary>
        /// 文件地址
        /// </summary>
        private string details_Address;
        public string Details_Address { get => details_Address; set => details_Address = value; }
        /// <summary>
        /// 修改时间
        /// </summary>
        private string details_Last_Update_Time;
        public string Details_Last_Update_Time { get => details_Last_Update_Time; set => details_Last_Update_Time = value; }
        /// <summary>
        /// 包含文件信息
        /// </summary>
        private string folder_Details;
        public string Folder_Details { get => folder_Details; set => folder_Details = value; }
    }


}
