/*
 * Maps raw server error text to readable Russian messages.
 */
using System.Collections.Generic;

namespace Slider.Common.Utils
{
    public static class WebUtils
    {
        /// <summary>
        /// Keys are lowercase fragments matched as substrings, so they must stay lowercase to match
        /// after ToLower.
        /// </summary>
        private static readonly Dictionary<string, string> _errorMessages = new Dictionary<string, string>
        {
            {
                "no valid key", "Ключ недействительный"
            },
            {
                "no user", "Неверно указан логин или пароль"
            },
            {
                "limit devace", "Ограничение на количество устройств. На 1 аккаунт возможно подключить только 2 устройства."
            },
            {
                "no valid token", "Время сессии истекло, попробуйте войти повторно."
            },
        };
        
        public static string GetReadableErrorMessage(string error)
        {            
            // A null error throws here. For example, 'Error: No User' lowercases to text
            // containing 'no user' and returns that message. Text that matches no key returns the
            // generic default below.
            error = error.ToLower();
            var errorMessage = "Ошибка запроса на сервер";
            foreach (var key in _errorMessages.Keys)
            {
                if (!error.Contains(key)) continue;
                errorMessage = _errorMessages[key];
                break;
            }

            return errorMessage;
        }
    }
}
