/*
 * Runs a supplied check action unless SkipCanExecuteTest is set, in which case it returns without
 * calling it.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server;

public class CanExecuteTest
{

    public bool SkipCanExecuteTest
    {
        get;
        set;
    } = false;

    public void TestCanExecute(Action testMethod)
    {
        if (SkipCanExecuteTest)
        {
            return;
        }

        testMethod.Invoke();
    }
}
