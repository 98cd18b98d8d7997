/// <summary>
/// Account kinds by numeric code. Codes 0 to 6 are fixed kinds and 11 to 20 are custom kinds, so 7
/// to 10 are unused.
/// </summary>
public enum AccountType
{
    ANONYMOUS = 0,            ///< 匿名
    REGISTERED = 1,           ///< 注册
    SINA_WEIBO = 2,           ///< 新浪
    QQ = 3,                   ///< QQ
    QQ_WEIBO = 4,             ///< QQ微博
    ND91 = 5,                 ///< 91用户
    WEIXIN = 6,               ///< 微信
    TYPE1 = 11,               ///< 自定义exdId类型
    TYPE2 = 12,
    TYPE3 = 13,
    TYPE4 = 14,
    TYPE5 = 15,
    TYPE6 = 16,
    TYPE7 = 17,
    TYPE8 = 18,
    TYPE9 = 19,
    TYPE10 = 20,
};
