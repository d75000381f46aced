/*
 * Settings dialog for notification targets: a Discord webhook, and a Telegram bot token with its
 * chat ID. The fields are loaded from the shared GlobalData instance when the window is built.
 * Saving writes each value back to GlobalData and to the registry under RegRoot, using the
 * GlobalData property name as the value name. Save buttons start disabled, are enabled by edits,
 * reset or clear, and are disabled again after a save. On a Telegram save the chat ID is not taken
 * from the form; it is read from the chat of the first update returned by the bot's getUpdates
 * endpoint.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Core.GlobalData;
using KWTools.JsonSupport;
using Newtonsoft.Json;
using RegistryKeyRepository;

namespace Core.UI
{
    /// <summary>
    ///  設定視窗
    /// </summary>
    public partial class NotifySettingsWindow : Window
    {
        /// <summary>
        /// 登冊位置
        /// </summary>
        public string RegRoot { get; private set; }

        /// <summary>
        /// Discord Webhook
        /// </summary>
        public string DiscordWebhook
        {
            // Backed directly by the text box, so the value is whatever is currently typed,
            // whether or not it has been saved; the two Telegram properties below work the same
            // way.
            get => DiscordWebhookTextBox.Text;
            set => DiscordWebhookTextBox.Text = value;
        }

        /// <summary>
        /// Telegram Token
        /// </summary>
        public string TelegramAPI
        {
            get => TelegramApiTextBox.Text;
            set => TelegramApiTextBox.Text = value;
        }

        /// <summary>
        /// Telegram Chat ID
        /// </summary>
        public string TelegramChatID
        {
            get => TelegramChatIDTextBox.Text;
            set => TelegramChatIDTextBox.Text = value;
        }

        private readonly GlobalData.GlobalData _globalData = GlobalData.GlobalData.GetInstance();
        private string _discordWebhook = string.Empty;

        private string _telegramAPI = string.Empty;

        private string _telegramChatID = string.Empty;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="regPath"></param>
        public NotifySettingsWindow(string regPath)
        {
            // InitializeComponent must run first, because the property assignments below write
            // into the text boxes it creates.
            InitializeComponent();
            RegRoot = regPath;

            DiscordWebhook = _globalData.DiscordWebhook;
            // Disabled after the text is set, because setting Text raises TextChanged, whose
            // handler enables the button; this way a freshly opened window shows nothing unsaved.
            SaveDiscordButton.IsEnabled = false;

            TelegramAPI = _globalData.TelegramAPI;
            TelegramChatID = _globalData.TelegramChatID;
            SaveTelegramButton.IsEnabled = false;
        }

        private void SaveDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            _globalData.DiscordWebhook = DiscordWebhook;
            // nameof yields the plain property name, so the registry value is named DiscordWebhook
            // and matches the GlobalData member.
            RegistryHelper.SetValue(RegRoot,nameof(_globalData.DiscordWebhook),DiscordWebhook);
            SaveDiscordButton.IsEnabled = false;
        }

        private void ResetDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            // Puts back the last saved value and leaves Save enabled, so that value can be written
            // again.
            DiscordWebhook = _globalData.DiscordWebhook;
            SaveDiscordButton.IsEnabled = true;
        }

        private void ClearDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            DiscordWebhook = string.Empty;
            SaveDiscordButton.IsEnabled = true;
        }

        private void DiscordWebhookTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveDiscordButton.IsEnabled = true;
        }

        /// <summary>
        /// Writes both Telegram fields to GlobalData and to the registry together. It is used both
        /// when clearing and after a successful chat ID lookup.
        /// </summary>
        private void SaveTelegram()
        {
            _globalData.TelegramAPI = TelegramAPI;
            _globalData.TelegramChatID = TelegramChatID;
            RegistryHelper.SetValue(RegRoot, nameof(_globalData.TelegramAPI), TelegramAPI);
            RegistryHelper.SetValue(RegRoot, nameof(_globalData.TelegramChatID), TelegramChatID);
            SaveTelegramButton.IsEnabled = false;
        }

        private void SaveTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            string token = TelegramAPI;
            // An empty token turns Telegram off: both fields are blanked and saved without any
            // network call.
            if (string.IsNullOrEmpty(token))
            {
                ChatIdStatusText.Text = string.Empty;
                TelegramAPI = string.Empty;
                TelegramChatID = string.Empty;
                SaveTelegram();
                return;
            }

            // Null from the lookup stands for every kind of failure: a bad status, an empty result
            // or an exception.
            string chatId = GetChatIdFromTelegram(token);
            if (string.IsNullOrEmpty(chatId))
            {
                ChatIdStatusText.Text = "儲存失敗：無法取得ChatID";
                // The previous saved pair is restored only when both of its parts exist. Otherwise
                // the rejected input stays in the boxes, unsaved. Save is then disabled after
                // these assignments, since they raise TextChanged.
                if (!string.IsNullOrEmpty(_globalData.TelegramAPI) && !string.IsNullOrEmpty(_globalData.TelegramChatID))
                {
                    TelegramAPI = _globalData.TelegramAPI;
                    TelegramChatID = _globalData.TelegramChatID;
                }
                SaveTelegramButton.IsEnabled = false;
                return;
            }

            TelegramChatID = chatId;
            ChatIdStatusText.Text = string.Empty;

            _globalData.TelegramAPI = TelegramAPI;
            _globalData.TelegramChatID = TelegramChatID;
            SaveTelegram();
        }

        private string GetChatIdFromTelegram(string token)
        {
            const int MAX_UPDATES = 100;
            try
            {
                WebUrl45.HttpAgent httpAgent = new WebUrl45.HttpAgent("", MAX_UPDATES);
                string url = $"https://api.telegram.org/bot{token}/getUpdates";
                httpAgent.ExecGet(url);

                if (httpAgent.ResponseCode != (int)HttpStatusCode.OK)
                    return null;

                var response = JsonHelper.Deserialize<TelegramUpdateResponse>(httpAgent.ResponseContent);
                // Only the first update is read. For example, if the result holds updates from two
                // chats, the first chat's id is returned. An empty result, or a first update with
                // no message or chat, gives null.
                return response?.Ok == true && response.Result.Length > 0
                    ? response.Result[0].Message?.Chat?.Id.ToString()
                    : null;
            }
            catch (Exception)
            {
                // Any exception, such as from the request or from parsing the reply, becomes null,
                // so the caller shows the same failure text.
                return null;
            }
        }

        private void ResetTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            ChatIdStatusText.Text = string.Empty;
            TelegramAPI = _globalData.TelegramAPI;
            // Only the saved token is restored. The chat ID is blanked because the next save looks
            // it up again.
            TelegramChatID = string.Empty;
            SaveTelegramButton.IsEnabled = true;
        }

        private void ClearTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            ChatIdStatusText.Text = string.Empty;
            TelegramAPI = string.Empty;
            TelegramChatID = string.Empty;
            SaveTelegramButton.IsEnabled = true;
        }

        private void TelegramApiTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveTelegramButton.IsEnabled = true;
        }

        /// <summary>
        /// Declares just enough of the getUpdates reply to reach result[0].message.chat.id, with
        /// members mapped by their JSON names.
        /// </summary>
        private class TelegramUpdateResponse
        {
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("result")]
            public TelegramUpdate[] Result { get; set; }
        }

        private class TelegramUpdate
        {
            [JsonProperty("update_id")]
            public long UpdateId { get; set; }

            [JsonProperty("message")]
            public TelegramMessage Message { get; set; }
        }

        private class TelegramMessage
        {
            [JsonProperty("message_id")]
            public long MessageId { get; set; }

            [JsonProperty("chat")]
            public TelegramChat Chat { get; set; }
        }

        private class TelegramChat
        {
            [JsonProperty("id")]
            public long Id { get; set; }
        }
    }
}
