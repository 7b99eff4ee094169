/*
 * Defines the base contract that each service backend implements: querying invoices, changed
 * invoices, the company name and custom fields, handling access keys and notifications, and
 * managing its connection. Subclasses must supply the abstract queries and key handling, while the
 * virtual lifecycle hooks do nothing by default. Availability combines the subclass's key check
 * with a protected connection flag, which a subclass can clear to block queries. Restart is built
 * from Terminate followed by Initialize, so overrides of those two decide what a restart resets.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Commons;

namespace FenraNex
{
    /// <summary>
    /// 抽象业务处理类
    /// </summary>
    public abstract class ServiceProcessor
    {
        public ServiceType Source { get; private set; }

        public ServiceContext Context { get; private set; }

        /// <summary>
        /// 是否连接可用。如果为false，则不允许执行任务（即查询）
        /// </summary>
        protected bool mIsConnectionAvaliable = true;

        /// <summary>
        /// Both properties are assigned only here and have private setters, so a processor's
        /// service type and context stay fixed for its lifetime.
        /// </summary>
        protected ServiceProcessor( ServiceType svcType, ServiceContext context )
        {
            Context = context;
            Source = svcType;
        }

        #region Virtual API
        /// <summary>
        /// 初始化
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// 终结，回收所有可回收的资源
        /// </summary>
        public virtual void Terminate()
        {
        }

        /// <summary>
        /// 重启服务。
        /// 如果需要重置Processor定义的内部对象，可重写此方法
        /// </summary>
        public virtual void Restart()
        {
            // Terminate runs first so that resources are released before Initialize recreates
            // them; the reverse order would tear down the state that had just been initialized.
            Terminate();
            Initialize();
        }

        public virtual void LoadCustomFields( XmlDocument dataXml, Dictionary<string, string> dict )
        {
        }

        /// <summary>
        /// 连接是否可用
        /// </summary>
        public virtual bool IsAvailable()
        {
            // If HasAccessKey returns false, the connection flag is not consulted, and either
            // condition being false makes the processor unavailable.
            return HasAccessKey() && mIsConnectionAvaliable;
        }

        /// <summary>
        /// 连接
        /// </summary>
        public virtual void Connect()
        {
        }

        /// <summary>
        /// 续期Token。
        /// 返回true表示续期成功，false表示失败（一般需要重新授权）。
        /// override这个方法，在这个方法里执行Token续期的业务逻辑。
        /// </summary>
        public virtual bool RenewToken()
        {
            // Without an override, renewal always reports failure.
            return false;
        }

        /// <summary>
        /// 处理通知。
        /// 返回true表示进行后续处理，false表示不进行后续处理。
        /// </summary>
        public virtual bool ProcessNotification(string data)
        {
            // By default every notification passes on to further handling without its data being
            // inspected.
            return true;
        }
        #endregion

        #region Abstract API
        /// <summary>
        /// 查询指定发票
        /// </summary>
        public abstract XmlDocument QueryInvoiceData( Invoice invoice, CancelToken cancelToken );

        /// <summary>
        /// 查询服务端发生了变动的发票
        /// </summary>
        public abstract XmlElement QueryChangedInvoices( CancelToken cancelToken );

        /// <summary>
        /// 获取公司名
        /// </summary>
        public abstract string QueryCompanyName();

        /// <summary>
        /// 取账号已绑定的用户定义栏位列表
        /// </summary>
        public abstract List<string> QueryCustomFieldsList();

        /// <summary>
        /// 判断是否存在授权/接入Key
        /// </summary>
        public abstract bool HasAccessKey();

        /// <summary>
        /// 清除过期的授权/接入Key
        /// </summary>
        public abstract void ClearAccessKey();

        /// <summary>
        /// 创建授权表单
        /// </summary>
        public abstract Form CreateAuthForm();

        /// <summary>
        /// 断开通道
        /// </summary>
        public abstract void Disconnect();
        #endregion
    }
}
