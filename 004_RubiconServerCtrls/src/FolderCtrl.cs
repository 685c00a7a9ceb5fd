/*
 * Editor for tree nodes that have no data of their own: it shows only a wrapped explanatory text.
 * Its IServerCtrl methods do nothing, and it never raises Changed or BadData. The subclasses only
 * fix the text: for the areas, access levels, scripts and users folders, and for a second
 * addressed loop when the selected topology does not allow it.
 */
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Редактор узла без собственных данных (папка дерева, недоступный объект): показывает только пояснение
    /// </summary>
    public class FolderCtrl : UserControl, IServerCtrl
    {
        public FolderCtrl(string text)
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
        }

        /// <summary>
        /// There is nothing to load, apply or undo, so the object passed in is ignored.
        /// </summary>
        public void Init(ConfigObject obj, bool isCreateNew) { }
        public void Back() { }
        public void Apply() { }
        public void UnInit() { }

        public event OnChanged Changed;
        public event OnChanged BadData;
    }

    public class AreasCtrl : FolderCtrl
    {
        public AreasCtrl() : base("Области прибора. Выберите область, чтобы изменить её параметры; чтобы добавить область, выполните команду \"Добавить\".") { }
    }

    public class AccessLevelsCtrl : FolderCtrl
    {
        public AccessLevelsCtrl() : base("Уровни доступа прибора. Уровень доступа задаёт области и временные зоны, в которых пользователь может управлять прибором.") { }
    }

    public class ScriptsCtrl : FolderCtrl
    {
        public ScriptsCtrl() : base("Скрипты прибора. Выберите скрипт, чтобы изменить его инструкции; чтобы добавить скрипт, выполните команду \"Добавить\".") { }
    }

    public class UsersCtrl : FolderCtrl
    {
        public UsersCtrl() : base("Пользователи прибора. Выберите пользователя, чтобы изменить его уровень доступа и ключи.") { }
    }

    /// <summary>
    /// Второй адресный шлейф при топологии, которая его не допускает
    /// </summary>
    public class ErrorCtrl : FolderCtrl
    {
        public ErrorCtrl() : base("Второй адресный шлейф недоступен: при выбранной топологии адресного шлейфа работает только первый шлейф. Чтобы использовать второй шлейф, выберите топологию \"Два луча\" в настройках адресного шлейфа.") { }
    }
}
