/*
 * Turns an API set name, an API name within that set and a JSON object of arguments into a
 * RequestData that describes one HTTP call. A static JSON-style table maps each set to a default
 * host name, and maps each API to a method, a URL path template and, optionally, a host name of
 * its own. The table is parsed once into a JObject when the class is first used. GetRequestData
 * looks up the entry and resolves the host name through Hosts.GetHost. It then fills the {name}
 * placeholders in the path from the arguments and sends the remaining arguments as a query string
 * for GET or as the request body for every other method. When a user instance exists, that user's
 * token is attached as headers.
 */
using Newtonsoft.Json.Linq;
using quant.Models;
using System;
using System.Text.RegularExpressions;

namespace quant.Utils.ResourceManager
{
    /// <summary>
    /// Holds no instance state. The table text and its parsed form are static and shared by every
    /// caller, and GetRequestData only reads them. To add an endpoint, add an entry to the table
    /// text under an existing or new set. The entry's host name, or its set's host name, must be
    /// one that Hosts.GetHost can resolve.
    /// </summary>
    class Apis
    {
        /// <summary>
        /// The text is not strict JSON. Names are unquoted, strings use single quotes, a few
        /// objects end with a trailing comma, and two entries carry // remarks, so it relies on the
        /// parser accepting these forms. If an edit makes it unparsable, the static initializer
        /// throws and every use of the class fails. Each top-level key is a set name passed as
        /// apiSet, holding a host name and an apiMap. Each apiMap key is an apiName whose value has
        /// method, url and an optional host. Host values are names resolved later by Hosts.GetHost,
        /// and brace segments such as {strategy_id} are placeholders filled from the caller's
        /// arguments.
        /// </summary>
        private static readonly string _apisString = @"
        {
            data: {
                host: 'hostQuant',
                apiMap: {
                    getAvailableDataList: {
                        method: 'get',
                        url: '/data/available_list.json'
                    },
                    purchaseStockDataByKey: {
                        method: 'post',
                        url: '/data/purchase.json'
                    }
                }
            },
            strategy: {
                host: 'hostQuant',
                apiMap: {
                    getStrategyList: {
                        method: 'get',
                        url: '/strategy/list.json'
                    },
                    getHistoryYield: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/history_yield.json'
                    },
                    getArticles: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/articles.json'
                    },
                    getTransactions: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/transactions.json'
                    },
                    getIntroduction: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/introduction.json'
                    }
                }
            },
            user: {
                host: 'hostQuant',
                apiMap: {
                    getWatchList: {
                        method: 'get',
                        url: '/user/{user_id}/watch_list.json'
                    },
                    getStrategies: {
                        method: 'get',
                        url: '/user/{user_id}/strategies.json'
                    },
                    getReminders: {
                        method: 'get',
                        url: '/user/{user_id}/reminders.json'
                    },
                    getArticles: {
                        method: 'get',
                        url: '/user/{user_id}/articles.json'
                    },
                    getPurchases: {
                        method: 'get',
                        url: '/user/{user_id}/purchases.json'
                    },
                    getUserInfo: {
                        method: 'get',
                        url: '/user/{user_id}.json'
                    },
                    getPrivateEquityPermission: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/simu_conditions.json'
                    },
                    getIndicatorSetting: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/indicators/get_groups.json'
                    },
                    purchaseIndicator: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/indicators/buy.json'
                    },
                    setIndicator: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/indicators/settings.json'
                    },
                    getSimpleIndicatorSetting: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/indicators/get_my_indicators.json'
                    },
                    getMyTemplates: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/template/my_templates.json'
                    },
                    getTemplateById: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/template/{template_id}'
                    },
                    removeTemplateById: {
                        host: 'backtrackHost',
                        method: 'delete',
                        url: '/template/{template_id}'
                    },
                    saveTemplate: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/template/template.json'
                    }
                }
            },
            stock: {
                host: 'hostQuant',
                apiMap: {
                    getStockList: {
                        method: 'get',
                        url: '/stock/list.json'
                    },
                    getPrices: {
                        method: 'get',
                        url: '/stock/prices.json'
                    },
                    getHistory: {
                        method: 'get',
                        url: '/stock/history.json'
                    },
                    getKline: {
                        method: 'get',
                        url: '/quotes/{symbol}'
                    },
                    getStocks: {
                        method: 'get',
                        url: '/stocks'
                    },
                    addToWatchlist: {
                        method: 'post',
                        url: '/watchlists/default/symbols/{symbol}'
                    },
                    getStockInfo: {
                        method: 'get',
                        url: '/stockinfo/{symbols}'
                    },
                }
            },
            kline: {
                host: 'hostKline',
                apiMap: {
                    getKline: {
                        method: 'get',
                        url: '/klines/{symbol}/day/{start_time}/{end_time}'
                    }
                }
            },
            watchlist: {
                host: 'backtrackHost',
                apiMap: {
                    getWatchlist: {
                        method: 'get',
                        url: '/stock/watchlist.json'
                    },
                    getTopsBySymbols: {
                        method: 'get',
                        url: '/strategy/top_ones/{symbols}'
                    },
                    addToWatchlist: {
                        host: 'hostWatchlist',
                        method: 'put',
                        url: '/watchlists/default/symbols/{symbol}'
                    },
                    removeFromWatchlist: {
                        host: 'hostWatchlist',
                        method: 'delete',
                        url: '/watchlists/default/symbols/{symbol}'
                    },
                    clearWatchlist: {
                        host: 'hostWatchlist',
                        method: 'delete',
                        url: '/watchlists/default/symbols'
                    },
                    updateWatchlist: {
                        host: 'hostWatchlist',
                        method: 'put',
                        url: '/watchlists/default/symbols'
                    },
                    increaseLimit: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/increase_watchlist_limit.json'
                    }
                }
            },
            reminder: {
                host: 'hostQuant',
                apiMap: {
                    postStock: {
                        method: 'post',
                        url: '/reminder/stock.json'
                    },
                    postStrategy: {
                        method: 'post',
                        url: '/reminder/strategy.json'
                    },
                    postArticle: {
                        method: 'post',
                        url: '/reminder/articles.json'
                    },
                    getNewMessage: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/msg_state.json'
                    },
                    readNewMessage: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/update_state.json'
                    },
                    addPriceReminder: {
                        host: 'backtrackHost',
                        method: 'post',
                        url: '/stock/add_reminder.json'
                    },
                    getPriceReminderList: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/stock/reminders.json'
                    },
                    removePriceRemindersByIds: {
                        host: 'backtrackHost',
                        method: 'delete',
                        url: '/stock/reminders.json'
                    },
                    getPriceReminderCount: {
                        host: 'backtrackHost',
                        method: 'get',
                        url: '/stock/reminder_summary.json'
                    },
                }
            },
            article: {
                host: 'hostQuant',
                apiMap: {
                    getArticles: {
                        method: 'get',
                        url: '/articles.json'
                    },
                    getArticle: {
                        method: 'get',
                        url: '/article/{article_id}.json'
                    }
                }
            },
            auth: {
                host: 'hostAuth',
                apiMap: {
                    thirdLogin: {
                        method: 'post',
                        url: '/auth/users/open_sign_in.json'
                    },
                    login: {
                        method: 'post',
                        url: '/auth/users/sign_in.json'
                    },
                    signup: {
                        method: 'post',
                        url: '/auth/users.json'
                    },
                    updateAccount: {
                        method: 'put',
                        url: '/auth/users.json'
                    },
                    captcha: {
                        method: 'get',
                        url: '/auth/users/sign_up.json'
                    },
                    trial: {
                        method: 'post',
                        url: '/auth/try_users.json'
                    },
                    weixinBind: {
                        method: 'post',
                        url: '/auth/users/open_bind.json'
                    }
                }
            },
            backtrack: {
                host: 'backtrackHost',
                apiMap: {
                    save: {
                        method: 'post',
                        url: '/backtesting_result.json'
                    },
                    get: {
                        method: 'get',
                        url: '/{id}/backtesting_result.json'
                    },
                    fetchAccount: {
                        method: 'get',
                        url: '/account.json'
                    },
                    getStrategyRuleById: {
                        method: 'get',
                        url: '/strategy/{strategy_id}'
                    },
                    getStrategiesBySymbol: {
                        method: 'get',
                        url: '/{symbol}/strategies.json'
                    },
                    getMyStrategiesBySymbol: {
                        method: 'get',
                        url: '/{symbol}/my_strategies.json'
                    },
                    getSubscription: {
                        method: 'get',
                        url: '/my_sub_strategies.json'
                    },
                    pushStrategyToServer: {
                        method: 'post',
                        url: '/strategy.json'
                    },
                    removeStrategyById: {
                        method: 'delete',
                        url: '/strategy/{strategy_id}'
                    },
                    getStockBacktrackSummary: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/summary.json'
                    },
                    getStockStrategySettings: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/settings.json'
                    },
                    getStockBacktrackReport: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/returns.json'
                    },
                    getStockBacktrackOrders: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/orders.json'
                    },
                    setStockStrategy: {
                        method: 'post',
                        url: '/strategy/{strategy_id}/settings.json'
                    },
                    getTimeLine: {
                        method: 'get',
                        url: '/strategy/{symbol}/timeline.json'
                    },
                    getBacktrackById: {
                        method: 'get',
                        url: '/{strategy_id}/{backtesting_type}/backtesting.json'
                    },
                    getProgressById: {
                        method: 'get',
                        url: '/strategy/{strategy_id}/backtest_state.json'
                    },
                    publishStrategy: {
                        method: 'post',
                        url: '/publish.json'
                    },
                    subscribeStrategy: {
                        method: 'post',
                        url: '/strategy/{strategy_id}/subscribe.json'
                    },
                    removeSubscription: {
                        method: 'delete',
                        url: '/{strategy_type}/{strategy_id}/subscription.json'
                    },
                    enableSubscribe: {
                        method: 'post',
                        url: '/strategy/{strategy_id}/enable_sub.json'
                    },
                    disableSubscribe: {
                        method: 'post',
                        url: '/strategy/{strategy_id}/disable_sub.json'
                    },
                    unlockRecord: {
                        method: 'post',
                        url: '/strategy/{strategy_id}/sub_order.json'
                    },
                    testRemind: {
                        method: 'post',
                        url: '/test_weixin.json'
                    },
                    getTodayTopStrategies: {
                        method: 'get',
                        url: '/top_strategies.json'
                    },
                    getMyNotifications: {
                        method: 'get',
                        url: '/my_notifications.json'
                    },
                    getNotificationById: {
                        method: 'get',
                        url: '/my_notifications/{id}/{action}.json'
                    },
                    saveSmallfirmStrategy: {
                        method: 'post',
                        url: '/market_strategy.json'
                    },
                    removeSmallfirmStrategyById: {
                        method: 'delete',
                        url: '/market_strategy/{strategy_id}'
                    },
                    getSmallfirmBacktrackById: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/backtesting.json'
                    },
                    getSmallfirmProgressByKey: {
                        method: 'get',
                        url: '/market_strategy/{backtesting_key}/backtest_state.json'
                    },
                    getSmallfirmStrategies: {
                        method: 'get',
                        url: '/market_strategy/strategies.json'
                    },
                    getSmallfirmLeaderboards: {
                        method: 'get',
                        url: '/market_strategy/leaderboards.json'
                    },
                    getSmallfirmLeaderboardSummary: {
                        method: 'get',
                        url: '/market_strategy/leaderboards/summary.json'
                    },
                    getSpecificSmallfirmLeaderboards: {
                        method: 'get',
                        url: '/market_strategy/leaderboards/strategies.json'
                    },
                    getMarketLeaderboard: {
                        method: 'get',
                        url: '/market_strategy/leaderboards/strategies2.json'
                    },
                    getMySmallfirmStrategies: {
                        method: 'get',
                        url: '/market_strategy/my_strategies.json'
                    },
                    getSmallfirmStrategyRuleById: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}'
                    },
                    publishSmallfirmStrategy: {
                        method: 'post',
                        url: '/market_strategy/{strategy_id}/publish.json'
                    },
                    getPublishedSmallfirmStrategies: {
                        method: 'get',
                        url: '/market_strategy/my_published.json'
                    },
                    getPublishedMarketStrategies: {
                        method: 'get',
                        url: '/market_strategy/my_published2.json'
                    },
                    setSubscription: {
                        method: 'post',
                        url: '/market_strategy/{strategy_id}/settings.json'
                    },
                    subscribeMarketStrategy: {
                        method: 'post',
                        url: '/{strategy_type}/{strategy_id}/subscribe.json'
                    },
                    removeMarketSubscription: {
                        method: 'delete',
                        url: '/{strategy_type}/{strategy_id}/subscription.json'
                    },
                    enableMarketSubscribe: {
                        method: 'post',
                        url: '/{strategy_type}/{strategy_id}/enable_sub.json'
                    },
                    disableMarketSubscribe: {
                        method: 'post',
                        url: '/{strategy_type}/{strategy_id}/disable_sub.json'
                    },
                    getBacktrackSummary: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/summary.json'
                    },
                    getBacktrackReport: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/report.json'
                    },
                    getBacktrackReturns: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/returns.json'
                    },
                    getBacktrackPositions: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/positions.json'
                    },
                    getBacktrackOrders: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/orders.json'
                    },
                    getBacktrackRuleStatistics: {
                        method: 'get',
                        url: '/market_strategy/{backtesting_key}/stat.json'
                    },
                    getBacktrackRuleStatisticsDetail: {
                        method: 'get',
                        url: '/market_strategy/{backtesting_key}/rule_orders.json'
                    },
                    getBacktrackProfitableAndLossStocks: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/gain_and_loss.json'
                    },
                    getBacktrackProfitableStocks: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/gain.json'
                    },
                    getBacktrackLossStocks: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/loss.json'
                    },
                    unlockBacktrackProfitAndLoss: {
                        method: 'post',
                        url: '/market_strategy/{strategy_id}/take_a_look.json'
                    },
                    getBacktrackOrdersBySymbol: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/stock_orders.json'
                    },
                    publishSeekStrategy: {
                        method: 'post',
                        url: '/seeker/seeker.json'
                    },
                    getSeekStrategyList: {
                        method: 'get',
                        url: '/seeker/seekers.json'
                    },
                    getSeekStrategyById: {
                        method: 'get',
                        url: '/seeker/{seeker_id}'
                    },
                    checkCanGetSeekStrategyRule: {
                        method: 'post',
                        url: '/seeker/check_order.json'
                    },
                    getSeekStrategyRule: {
                        method: 'post',
                        url: '/seeker/strategy.json'
                    },
                    addFavorite: {
                        method: 'post',
                        url: '/market_strategy/add_fav.json'
                    },
                    removeFavorite: {
                        method: 'post',
                        url: '/market_strategy/remove_fav.json'
                    },
                    getMyFavorite: {
                        method: 'get',
                        url: '/market_strategy/my_fav.json'
                    },
                    getNewStrategies: {
                        method: 'get',
                        url: '/market_strategy/new_strategies.json'
                    },
                    setMarketStrategy: {
                        method: 'post',
                        url: '/market_strategy/{strategy_id}/settings.json'
                    },
                    getMarketStrategySettings: {
                        method: 'get',
                        url: '/market_strategy/{strategy_id}/settings.json'
                    },
                    publishMarketStrategy: {
                        method: 'post',
                        url: '/market_strategy/{strategy_id}/publish2.json'
                    },
                    getTodayTopMarketStrategies: {
                        method: 'get',
                        url: '/market_strategy/top_strategies.json'
                    },
                    getStockIndicatorSignals: {
                        method: 'get',
                        url: '/stock_indicator/{symbol}/signals.json'
                    },
                    getStockIndicatorReport: {
                        method: 'get',
                        url: '/stock_indicator/{symbol}/{stock_indicator_id}/report.json'
                    },
                    getStockIndicatorRecord: {
                        method: 'get',
                        url: '/stock_indicator/{symbol}/{stock_indicator_id}/signals.json'
                    }
                }
            },
            task: {
                host: 'backtrackHost',
                apiMap: {
                    getTaskState: {
                        method: 'get',
                        url: '/task_state.json'
                    },
                    getPoints: {
                        method: 'post',
                        url: '/get_points.json'
                    },
                    checkin: {
                        method: 'post',
                        url: '/checkin.json'
                    },
                    getBetInfo: {
                        method: 'get',
                        url: '/get_bet.json'
                    },
                    betMarket: {
                        method: 'post',
                        url: '/{bet_id}/bet.json'
                    },
                    getTodayBets: {
                        method: 'get',
                        url: '/today_bets.json'
                    },
                    getMyBets: {
                        method: 'get',
                        url: '/my_bets.json'
                    },
                    getInvitedCode: {
                        method: 'get',
                        url: '/download/invited_code.json'
                    },
                    getAppBootMessage: {
                        method: 'get',
                        url: '/misc/push.json'
                    },
                    getUserNameById: {
                        method: 'get',
                        url: '/users/{user_code}.json'
                    },
                    getIPOBySymbol: {
                        method: 'get',
                        url: '/stock/basics/{symbol}'
                    },
                    finishNewUserTask: {
                        method: 'post',
                        url: '/misc/finish_task.json'
                    },
                }
            },
            fund: {
                host: 'backtrackHost',
                apiMap: {
                    getMySFund: {
                        method: 'get',
                        url: '/my_portfolio.json'
                    },
                    getMySFundNew: {
                        method: 'get',
                        url: '/portfolios/my_portfolios.json'
                    },
                    saveSFund: {
                        method: 'post',
                        url: '/portfolio.json'
                    },
                    followSFund: {
                        method: 'post',
                        url: '/portfolios/follow.json'
                    },
                    unFollowSFund: {
                        method: 'post',
                        url: '/portfolios/unfollow.json'
                    },
                    getSFundReport: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/report.json'
                    },
                    getSFundReturns: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/returns.json'
                    },
                    getSFundLeaderboard: {
                        method: 'get',
                        url: '/portfolios/leaderboards.json'
                    },
                    getSFundLeaderboard2: {
                        method: 'get',
                        url: '/portfolios/leaderboards2.json'
                    },
                    getSFundStrategiesComp: {
                        method: 'get',
                        url: '/portfolios/strategies.json'
                    },
                    getSFundPosition: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/positions.json'
                    },
                    getSFundOrders: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/orders.json'
                    },
                    getSFundStrategies: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/follows.json'
                    },
                    getSFundSummary: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/summary.json'
                    },
                    getSFundSettings: {
                        method: 'get',
                        url: '/portfolios/{portfolio_id}/portfolio_settings.json'
                    },
                    injectMoney: {
                        method: 'post',
                        url: '/portfolios/{portfolio_id}/recharge.json'
                    },
                    withdraw: {
                        method: 'post',
                        url: '/portfolios/{portfolio_id}/withdraw.json'
                    },
                    setSubscriptionCoin: {
                        method: 'post',
                        url: '/portfolios/{portfolio_id}/settings.json'
                    },
                    checkHasVisible: {
                        method: 'get',
                        url: '/portfolios/check_visible.json'
                    },
                    getTodayFundInfo: {
                        method: 'get',
                        url: '/portfolios/returns_today.json'
                    },
                    setWidgetFund: {
                        method: 'post',
                        url: '/portfolios/show_in_widget.json'
                    },
                    setCountReturns: {
                        method: 'post',
                        url: '/portfolios/count_returns.json'
                    },
                    subscribeSFund: {
                        method: 'post',
                        url: '/portfolio/{portfolio_id}/subscribe.json'
                    }
                }
            },
            activity: {
                host: 'backtrackHost',
                apiMap: {
                    getPopularStocks: {
                        method: 'get',
                        url: '/stock/hot.json'
                    }
                }
            },
            selector: {
                host: 'backtrackHost',
                apiMap: {
                    saveSelector: {
                        method: 'post',
                        url: '/selector/selector.json'
                    },
                    getMySelectors: {
                        method: 'get',
                        url: '/selector/my_selectors.json'
                    },
                    getRuleById: {
                        method: 'get',
                        url: '/selector/{selector_id}'
                    },
                    execSelector: {
                        method: 'post',
                        url: '/selector/exec.json'
                    },
                    getProgressById: {
                        method: 'get',
                        url: '/selector/{selector_id}/select_state.json'
                    },
                    getResultById: {
                        method: 'get',
                        url: '/selector/{selector_id}/result.json'
                    },
                    clearJob: {
                        method: 'post',
                        url: '/selector/clear_jobs.json'
                    },
                    execSelectorBacktrack: {
                        method: 'post',
                        url: '/selector/backtesting.json'
                    },
                    getBacktrackProgressById: {
                        method: 'get',
                        url: '/selector/{selector_id}/backtest_state.json'
                    },
                    clearBacktrackJob: {
                        method: 'post',
                        url: '/selector/clear_backtest_jobs.json'
                    },
                    getBacktrackOrders: {
                        method: 'get',
                        url: '/selector/{selector_id}/selections.json'
                    },
                    removeSelector: {
                        method: 'delete',
                        url: '/selector/{selector_id}'
                    },
                    publishSelector: {
                        method: 'post',
                        url: '/selector/publish.json'
                    },
                    getSummary: {
                        method: 'get',
                        url: '/selector/{selector_id}/summary.json'
                    },
                    getSettings: {
                        method: 'get',
                        url: '/selector/{selector_id}/settings.json'
                    },
                    setSelector: {
                        method: 'post',
                        url: '/selector/{selector_id}/settings.json'
                    },
                    getBacktrackReport: {
                        method: 'get',
                        url: '/selector/{selector_id}/report.json'
                    },
                    subscribeSelector: {
                        method: 'post',
                        url: '/selector/{selector_id}/subscribe.json'
                    },
                    unsubscribeSelector: {
                        method: 'delete',
                        url: '/selector/{selector_id}/subscription.json'
                    },
                    getLeaderboard: {
                        method: 'get',
                        url: '/selector/leaderboards/selectors.json'
                    },
                    getArticles: {
                        method: 'get',
                        url: '/selector/article.json'
                    },
                    getTopArticles: {
                        method: 'get',
                        url: '/selector/top_article.json'
                    }
                }
            },
            indicator: {
                host: 'backtrackHost',
                apiMap: {
                    getIndicatorFunctions: {
                        method: 'get',
                        url: '/funcs/funcs.json'
                    },
                    testIndicator: {
                        method: 'post',
                        url: '/indicators/testing.json'
                    },
                    getTestResult: {
                        method: 'get',
                        url: '/indicators/{test_id}/test_result.json'
                    },
                    saveIndicator: {
                        method: 'post',
                        url: '/indicators/indicator.json'
                    },
                    updatePublishedIndicator: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/update.json'
                    },
                    getMyPurchasedIndicators: {
                        method: 'get',
                        url: '/indicators/my_purchased.json'
                    },
                    getMyPurchasedThemeIndicators: {
                        method: 'get',
                        url: '/indicators/my_purchased_themed.json'
                    },
                    getMyIndicators: {
                        method: 'get',
                        url: '/indicators/my_indicators.json'
                    },
                    getIndicatorRuleById: {
                        method: 'get',
                        url: '/indicators/{indicator_id}/detail.json'
                    },
                    getIndicatorInfoById: {
                        method: 'get',
                        url: '/indicators/{indicator_id}/info.json'
                    },
                    removeIndicatorById: {
                        method: 'delete',
                        url: '/indicators/{indicator_id}'
                    },
                    publishIndicator: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/publish.json'
                    },
                    getIndicatorMarket: {
                        method: 'get',
                        url: '/indicators/published.json'
                    },
                    purchaseIndicator: {
                        method: 'post',
                        url: '/indicators/buy_indicator.json'
                    },
                    submitIndicatorToMarket: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/tolist.json'
                    },
                    getMyEnabledIndicators: {
                        method: 'get',
                        url: '/indicators/my_enabled.json'
                    },
                    getMySavedIndicator: {      // 获取的是以保存指标的规则，受控策略使用
                        method: 'get',
                        url: '/indicators/my_saved.json'
                    },
                    getMySavedIndicators: {
                        method: 'get',
                        url: '/indicators/my_saved_indicators.json'
                    },
                    getMyPublishedIndicators: {
                        method: 'get',
                        url: '/indicators/my_published_indicators.json'
                    },
                    getIndicatorsByIds: {
                        method: 'get',
                        url: '/indicators/{indicator_list}/list.json'
                    },
                    setIndicatorById: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/settings.json'
                    },
                    enableIndicator: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/enable.json'
                    },
                    disableIndicator: {
                        method: 'post',
                        url: '/indicators/{indicator_id}/disable.json'
                    },
                    getLeaderboard: {
                        method: 'get',
                        url: '/indicators/leaderboards/indicators.json'
                    }
                }
            },
            alert: {
                host: 'backtrackHost',
                apiMap: {
                    saveAlert: {
                        method: 'post',
                        url: '/alert/alert.json'
                    },
                    getAlertById: {
                        method: 'get',
                        url: '/alert/{alert_id}'
                    },
                    getSystemAlerts: {
                        method: 'get',
                        url: '/alert/system_alerts.json'
                    },
                    getMyAlerts: {
                        method: 'get',
                        url: '/alert/my_alerts.json'
                    },
                    removeAlertById: {
                        method: 'delete',
                        url: '/alert/{alert_id}'
                    },
                    subscribeAlertById: {
                        method: 'post',
                        url: '/alert/{alert_id}/subscribe.json'
                    },
                    enableAlertById: {
                        method: 'post',
                        url: '/alert/{alert_id}/enable_sub.json'
                    },
                    disableAlertById: {
                        method: 'post',
                        url: '/alert/{alert_id}/disable_sub.json'
                    }
                }
            },
            notifications: {
                host: 'backtrackHost',
                apiMap: {
                    getPortfolioNotifications: {
                        method: 'get',
                        url: '/notifications/portfolios/my_notifications.json'
                    }
                }
            },
            feedback: {
                host: 'hostFeedback',
                apiMap: {
                    send: {
                        method: 'post',
                        url: '/feedbacks'
                    },
                    messages: {
                        method: 'get',
                        url: '/feedbacks'
                    }
                }
            },
            unlockArticles: {
                host: 'hostUnlockArticles',
                apiMap: {
                    getUnlockList: {
                        method: 'get',
                        url: '/unlocked_list.json'
                    },
                    unlockTopic: {
                        method: 'post',
                        url: '/{id}/unlock_topic.json'
                    },
                    unlockArticle: {
                        method: 'post',
                        url: '/{id}/unlock_article.json'
                    }
                }
            },
            qrCode: {
                host: 'backtrackHost',
                apiMap: {
                    getImage: {
                        method: 'get',
                        url: '/qrcode.json'
                    },
                    checkLogin: {
                        method: 'get',
                        url: '/qrcode_login.json'
                    }
                }
            },
            log: {
                host: 'backtrackHost',
                apiMap: {
                    sendBacktestLog: {
                        method: 'post',
                        url: '/strategy/backtesting_log.json',
                    }
                }
            },
            bbs: {
                host: 'backtrackHost',
                apiMap: {
                    login: {
                        method: 'get',
                        url: '/bbs_signin.json'
                    },
                    getTodayArtical: {
                        method: 'get',
                        url: '/recommend_post.json'
                    },
                    getArticles: {
                        method: 'get',
                        url: '/forum_posts.json'
                    }
                }
            },
            order: {
                host: 'backtrackHost',
                apiMap: {
                    buy: {
                        method: 'post',
                        url: '/order/buy.json'
                    }
                }
            },
            update: {
                host: 'hostUpdate',
                apiMap: {
                    getUpdateServer: {
                        method: 'get',
                        url: '/misc/urls.json'
                    },
                    getUpdateInfo: {
                        method: 'get',
                        url: '/datasets/{repo_name}/day/meta'   // 需要参数 upgrade_type = full / partial，current_version = xxx（git的commit号）, app_version = xxx
                    },
                    getUpdatePackage: {
                        method: 'get',
                        url: '/dataset-packages/{upgrade_package_name}'
                    }
                }
            },
            test: {
                host: 'backtrackHost',
                apiMap: {
                    buySimu: {
                        method: 'post',
                        url: '/buy_quant_mode.json'
                    }
                }
            }
        }";

        /// <summary>
        /// Parsed once, during type initialization. It must stay declared after _apisString,
        /// because static field initializers run in textual order: moved above it, this line would
        /// parse a null string. The parsed tree is shared by all calls and only read by
        /// GetRequestData, so writing into it would change every later lookup. Because the table is
        /// parsed only here, the text is checked only when the class is first touched, and not when
        /// the program is built.
        /// </summary>
        private static JObject _apisJObj = JObject.Parse(_apisString);

        /// <summary>
        /// Returns null in three cases: apiSet is not a top-level key, apiName is not in that set's
        /// apiMap, or a placeholder in the URL has no matching field in jo. Callers must check for
        /// null before sending. jo is edited in place: each field used to fill a placeholder is
        /// removed from it, and for non-GET calls the same object becomes the body. isUseCache and
        /// isNotRequestWithCache are only handed to the RequestData constructor and not read
        /// anywhere else in this method.
        /// </summary>
        public static RequestData GetRequestData(string apiSet, string apiName, JObject jo, bool isUseCache = true, bool isNotRequestWithCache = false)
        {
            // Indexing a JObject by a name it lacks yields null rather than throwing, and the null
            // check below relies on that. Property names are matched case-sensitively, so
            // 'Backtrack' would not find the backtrack set. Some set names, such as unlockArticles
            // and qrCode, are camel-cased and must be passed exactly that way.
            JToken apiSetObj = _apisJObj[apiSet];
            // Built before the lookups are known to succeed. On any of the null returns below,
            // this object is simply dropped, together with any header already placed on it. The
            // two cache flags travel inside it unchanged, so their meaning is decided wherever
            // RequestData is consumed.
            RequestData requestData = new RequestData(isUseCache, isNotRequestWithCache);
            
            // Headers depend only on whether a user instance exists, not on which API is called.
            // Endpoints in the auth set, such as login, signup or captcha, therefore also go out
            // with the token header whenever GetInstance returns an object.
            User user = User.GetInstance();
            // When GetInstance returns null, Header is never assigned here and keeps whatever
            // value the RequestData constructor gave it. Every other field is still built
            // normally, so a request can be produced without any auth header.
            if (user != null)
            {
                // A fresh JObject is built on every call, so one request's headers are never the
                // same object as another's. x-api-client is a fixed client identifier.
                // x-auth-token carries Authtoken as read at this moment, so a token that changes
                // later is not reflected in a RequestData that was already built.
                requestData.Header = new JObject
                {
                    { "x-api-client", "evrator.quant" },
                    { "x-auth-token", user.Authtoken }
                };
            }

            // An unknown set name skips straight to the final return null. In that case the header
            // assignment above has already happened but has no effect.
            if (apiSetObj != null)
            {
                // Every set in the table has an apiMap, so this second lookup yields null only
                // when apiName is absent from the chosen set. Lookups are scoped to one set, so
                // the same name can mean different endpoints. For example, getProgressById
                // resolves to /strategy/{strategy_id}/backtest_state.json under backtrack but to
                // /selector/{selector_id}/select_state.json under selector. getArticles likewise
                // exists in the strategy, user, article, selector and bbs sets with different
                // paths.
                JToken apiObj = apiSetObj["apiMap"][apiName];

                // A missing API within a known set ends in the else branch, which returns null. A
                // found entry is always turned into a full RequestData unless a placeholder
                // argument is missing.
                if (apiObj != null)
                {
                    // The table writes methods in lower case. Upper-casing gives GET, POST, PUT or
                    // DELETE, and the GET check further down compares against the upper-case form.
                    // Without this line, every GET would fail that check and send its arguments as
                    // a body instead of a query string. Methods are not validated against a list,
                    // so whatever text an entry holds is passed on upper-cased.
                    requestData.Method = apiObj["method"].ToString().ToUpper();
                    // An entry's own host wins over its set's host. user.getUserInfo has no host
                    // and uses hostQuant, while user.getMyTemplates names backtrackHost, so its
                    // URL becomes the base for backtrackHost followed by
                    // /template/my_templates.json. In the watchlist set, the add, remove, clear
                    // and update entries use hostWatchlist. getWatchlist and getTopsBySymbols fall
                    // back to the set's backtrackHost, and increaseLimit names backtrackHost
                    // itself.
                    if (apiObj["host"] != null)
                    {
                        // The base from Hosts.GetHost and the path are joined by plain
                        // concatenation, with no slash added or removed between them. At this
                        // point the URL still contains its {name} placeholders.
                        requestData.Url = Hosts.GetHost(apiObj["host"].ToString()) + apiObj["url"];
                    }
                    else
                    {
                        // Fallback to the set-level host. Every set in the table defines one, so
                        // for every shown entry one of the two branches finds a host name.
                        requestData.Url = Hosts.GetHost(apiSetObj["host"].ToString()) + apiObj["url"];
                    }

                    // Matches a brace pair around one or more word characters (letters, digits and
                    // underscore). This covers every placeholder in the table, such as
                    // {strategy_id}, {backtesting_key} or {upgrade_package_name}. A placeholder
                    // containing any other character, such as a hyphen, would not match and would
                    // be sent literally in the URL.
                    Regex regex = new Regex(@"\{\w+\}");

                    // The matches are computed against the URL string as it stood before any
                    // replacement, and each iteration replaces by the match's own text, so
                    // rewriting requestData.Url inside the loop does not disturb the iteration.
                    // For backtrack.getBacktrackById with jo {strategy_id: 12, backtesting_type:
                    // 'day', page: 1}, the path /{strategy_id}/{backtesting_type}/backtesting.json
                    // becomes /12/day/backtesting.json, and jo is left holding only page.
                    foreach (Match match in regex.Matches(requestData.Url))
                    {
                        // Strips the braces from the match. '{symbol}' has length 8, so
                        // Substring(1, 6) gives 'symbol', which is the field name looked up in jo.
                        var field = match.Value.Substring(1, match.Value.Length - 2);

                        // A missing argument aborts the whole build, and a null jo fails on the
                        // first placeholder. Fields consumed by earlier placeholders in this loop
                        // have already been removed from jo. For example, with {symbol: 'X'} for
                        // stock_indicator/{symbol}/{stock_indicator_id}/report.json, symbol is
                        // gone from the caller's object even though null comes back.
                        if (jo == null || jo[field] == null)
                        {
                            // The caller gets the same null as for an unknown set or name, so the
                            // return value alone cannot tell these three cases apart.
                            return null;
                        }

                        // The value's text form is inserted as is, without URL-encoding, unlike
                        // the query-string values built below. A number 12 becomes '12', and a
                        // string value appears without surrounding quotes. String.Replace swaps
                        // every occurrence of this placeholder text in the URL, not just the first
                        // one.
                        requestData.Url = requestData.Url.Replace(match.Value, jo[field].ToString());
                        // Removing the field keeps it from also appearing in the query string or
                        // the body. This changes the caller's JObject, so a caller that reuses one
                        // object for several requests has to put the placeholder fields back
                        // before each call.
                        jo.Remove(field);
                    }

                    // After the removals, an object with no fields left prints as '{}', which is
                    // how an empty or emptied argument object is detected. In that case nothing is
                    // sent beyond the URL, for GET and other methods alike. A null jo only reaches
                    // this check when the URL had no placeholders, since the loop returns null
                    // otherwise.
                    if (jo == null || jo.ToString().Equals("{}"))
                    {
                        // Set to null so that a POST, PUT or DELETE with no remaining fields
                        // carries no body object, rather than an empty one.
                        requestData.Data = null;
                    }
                    else if (requestData.Method.Equals("GET"))
                    {
                        // Builds "?k1=v1&k2=v2&", and the trailing "&" is trimmed below. For
                        // example, with {page: 2, size: 20} left over, the URL gains
                        // "?page=2&size=20". Keys and values are URL-encoded, and nested
                        // objects or arrays are written in their JSON text form.
                        var urlParam = "?";
                        // Fields are written in the object's own property order, which is the
                        // order in which they were added. Placeholder fields are already gone, so
                        // for a given jo the query string always comes out the same.
                        foreach (var kv in jo)
                        {
                            // Uri.EscapeDataString encodes reserved characters such as '&', '='
                            // and spaces. A value like 'a&b' therefore becomes 'a%26b' and cannot
                            // split into two parameters, and a value containing '=' cannot shift
                            // where the key ends.
                            urlParam += Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value.ToString()) + "&";
                        }
                        // This line is reached only when jo still has at least one field, so the
                        // string here always ends in '&'. Cutting one character therefore never
                        // removes the leading '?'.
                        urlParam = urlParam.Substring(0, urlParam.Length - 1);
                        // Appended directly after the path. No URL in the table already contains
                        // '?', so the result has exactly one query part. This holds for
                        // update.getUpdateInfo as well, whose upgrade_type, current_version and
                        // app_version arguments arrive here as ordinary query fields.
                        requestData.Url += urlParam;
                        // GET arguments travel only in the URL, so the body is cleared, even
                        // though jo still holds those same fields.
                        requestData.Data = null;
                    }
                    else
                    {
                        // Any method other than GET, including PUT and DELETE, gets the remaining
                        // fields as its body. This is the same JObject the caller passed in, minus
                        // the placeholder fields, not a copy, so later edits to it by the caller
                        // show up in the request. For reminder.removePriceRemindersByIds, a DELETE
                        // with no placeholders, every argument ends up in the body.
                        requestData.Data = jo;
                    }
                    // At this point Method, Url and Data are all set, and Header is set whenever a
                    // user instance existed. The URL holds no unfilled placeholders, because any
                    // missing field returned null inside the loop.
                    return requestData;
                }
                else
                {
                    // Reached when the set exists but its apiMap has no entry named apiName.
                    // Nothing about the request is kept.
                    return null;
                }
            }
            // Reached only when apiSet is not a top-level key in the table.
            return null;
        }

    }
}
