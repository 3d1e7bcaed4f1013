#region usings

using ZENRAVIA.Server.ChatServer;
using Network.Core;
using SharedTypes;

#endregion

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// The methods marked BATCH_ENABLED may be grouped with other calls when sent.
	/// </summary>
	[RemoteClass]
	[LCallsProfiler(false)]
    public interface IChatClient
    {
		/// <summary>
        /// Метод уведомляет игроков о новом системном сообщении чата (локационного чата)
        /// </summary>
		/// <param name="type">тип чата</param>
		/// <param name="chatId">id чата</param>
		/// <param name="msgData">сериализованное сообщение ServerMessageDescription</param>
		[RemoteMethod(Batching.BATCH_ENABLED)]
		void onChatMsg(byte type, long chatId, byte[] msgData);

        /// <summary>
        /// пришло сообщение в глобальный чат
        /// </summary>
        /// <param name="isGM">правда: системное. Ложь: от GM-а</param>
        /// <param name="nick">ник отправителя</param>
        /// <param name="chevron">чеврон отправителя</param>
        /// <param name="msg">текст сообщения</param>
		[RemoteMethod(Batching.BATCH_ENABLED)]
		void onMegaphoneMsg(bool isGM, string nick, string chevron, string msg);

		[RemoteMethod(Batching.BATCH_ENABLED)]
        void onMegaphoneEvent(MegaphoneEvent eventData);

        /// <summary>
        /// type and chatRoomId identify which room the remote chatRoom object belongs to.
        /// </summary>
        [RemoteMethod]
        void setChatRoom(byte type, long chatRoomId, RIChatRoomForClient chatRoom);


        [RemoteMethod]
        void setPrivateChatRoomParams(PrivateChatParams par);
	};
}
