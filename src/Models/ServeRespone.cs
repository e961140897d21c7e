namespace valrarex.Models
{
    /// <summary>
    /// 获取服务端返回的JSON字符
    /// </summary>
    public class ServeRespone
    {
        /// <summary>
        /// 响应状态
        /// </summary>
        public string Status_Code { get; set; }

        /// <summary>
        /// 相应消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 相应实体
        /// </summary>
        public object Entity { get; set; }
        /// <summary>
        /// 异步参数
        /// </summary>
        public _PageAsynParameter AsynParameter
        {
            // A plain pass-through with no notification. It is null until the caller assigns a
            // parameter object.
            get
            {
                return _asynParameter;
            }

            set
            {
                _asynParameter = value;
            }
        }

        private _PageAsynParameter _asynParameter;
    }
}
