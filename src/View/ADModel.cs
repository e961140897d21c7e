/*
 * Holds a key/value string pair and a visibility flag; only IsVis notifies bound listeners through
 * PropertyChanged, while Key and Value change silently.
 */
using System.Windows;
using System.ComponentModel;

namespace valrarex.View
{
    /// <summary>
    /// 广告资源模型
    /// </summary>
    public class ADModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性变更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 键字段：标识符资源键
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 值字段：资源执行标识符
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 可见性属性
        /// </summary>
        private Visibility isVis;

        /// <summary>
        /// 可见性属性
        /// </summary>
        public Visibility IsVis
        {
            get { return this.isVis; }
            // Raises the notification on every assignment, even an unchanged value; the
            // null-conditional call skips it when nothing is subscribed.
            set { this.isVis = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVis")); }
        }

        /// <summary>
        /// 构造器：实例化的过程
        /// </summary>
        public ADModel(string Key, string Value, Visibility IsVis = Visibility.Visible)
        {
            this.Key = Key;
            this.Value = Value;
            // No handler can be attached yet, so this only stores the value, Visible by default.
            this.IsVis = IsVis;
        }
    }
}
