namespace RalsaNo.State {
}
