/// <summary>
/// The analytics events that the game logs.
/// </summary>
public enum AnalyticsEvent
{
    StartPurchase,
    CompletePurchase,
    RejectPurchase,
    SocialLoginAccept,
    SocialLoginDiscard,
    BattleStarted,
    BattleEmoji,
    BattleReconnected,
    TrackBattleOrMetaGameReady,
    TutorialStepComplete,
    TutorialBubbleSkiped
}
