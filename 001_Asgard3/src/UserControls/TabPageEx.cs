using System;
using System.Data;

namespace Asgard3.UserControls
{
    public delegate void AfterRowSelectEventHandler(object sender, DataRow SelectedRow);

    public delegate void AfterSelectEventHandler();

    public delegate void ExitEventEventHandler(object sender);

    public enum TabPageExPageType
    {
        Console = 1,
        Updates = 2,
        BattleNetProfile = 3
    }
}
