namespace SharedTypes
{
    // Решение по обработке заявки на дружбу
    public enum HeroFriendshipAcceptResult: int
    {
        /// <summary>
        /// Ok is 1. An unset result is 0, which reads as UnknownError, not success.
        /// </summary>
        UnknownError = 0,
        Ok,                                             // OK
        PlayerNotFound,                                 // Игрок не найден
        PlayerFriendshipRequestLimitReached,            // У игрока слишком много заявок в друзья
        FriendshipRequestDailyLimitReаched,             // На протяжении суток вами получено и отправлено уже N заявок.Подождите несколько часов.
        FriendshipRequestNotFound,                      // Запроса не существует. Скорее всего, запрос был отклонен
        ErrorOnAddIngameFriend,                         // Не удалось добавить друга
    }

    // Результат отклонения заявки на дружбу
    public enum HeroFriendshipRejectResult: int
    {
        /// <summary>
        /// Ok and PlayerNotFound are 1 and 2 in all four friendship enums.
        /// </summary>
        UnknownError = 0,
        Ok,                                             // OK
		PlayerNotFound,                                 // Игрок не найден
        /// <summary>
        /// This value is 3 here but 5 in the accept result. Don't compare codes across these enums.
        /// </summary>
        FriendshipRequestNotFound,                      // Запроса не существует. Скорее всего, запрос был отклонен
    }

    // Результат запроса на удаление из друзей
    public enum HeroFriendshipRemoveResult: int
    {
        UnknownError = 0,
        Ok,                                             // OK
        PlayerNotFound,                                 // Игрок не найден
    }

    // Результат запроса на добавление в друзья
    public enum HeroFriendshipRequestResult: int
    {
        /// <summary>
        /// Values 0 to 4 match the accept result, so those codes line up between the two.
        /// </summary>
        UnknownError = 0,
        Ok,                                             // OK
        PlayerNotFound,                                 // Игрок не найден
        PlayerFriendshipRequestLimitReached,            // У игрока слишком много заявок в друзья
        FriendshipRequestDailyLimitReаched,             // На протяжении суток вами получено и отправлено уже N заявок.Подождите несколько часов.
    }
}
