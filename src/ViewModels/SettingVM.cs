/*
 * Supplies the settings page's left-side button list, filled in the constructor with two entries
 * labelled "basic" and "transfer".
 */
using System.Collections.Generic;
using valrarex.Models;
using System.Windows.Media;
using valrarex.Properties;

namespace valrarex.ViewModels
{
    public class SettingVM
    {
        private List<MainLeftBtnModel> leftBtn = new List<MainLeftBtnModel>();
        public List<MainLeftBtnModel> LeftBtn
        {
            get { return leftBtn; }
            set { leftBtn = value; }
        }
        public SettingVM()
        {
            #region 对象
            // Each icon comes from path markup stored in resources; malformed markup makes
            // Geometry.Parse throw FormatException.
            this.LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.SettingLeftBtn_基本), "基本"));
            this.LeftBtn.Add(new MainLeftBtnModel(Geometry.Parse(Resources.SettingLeftBtn_传输), "传输"));
            #endregion
        }
    }
}
