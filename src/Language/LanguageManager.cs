/*
 * Keeps the application's language resources in step with the XAML files found in the Language
 * folder next to the executable. The static constructor collects the language names once, from the
 * file names. SetAppLanguage then loads the chosen file as a ResourceDictionary and swaps it into
 * the application resources through ChangeLanguage, falling back to the default language when that
 * fails. GetLanguageValue reads strings from whichever dictionary is currently merged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using libmpv.Extensions;
using Player.Ui;
using MainWindow = belreren.MainWindow;

namespace belreren.Language;

public static class LanguageManager
{
    public static List<string> Languages;
    static LanguageManager()
    {
        BaseDirectoryUri = new Uri(AppDomain.CurrentDomain.BaseDirectory);

        Languages = new List<string>(2);
        var di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language"));
        // A missing folder or a folder with no .xaml files leaves the list empty, so every later
        // SetAppLanguage call falls through to the default language.
        if (!di.Exists) return;

        var langfiles = di.GetFiles("*.xaml", SearchOption.TopDirectoryOnly);
        if (langfiles.Length == 0) return;

        foreach (var fi in langfiles)
        {
           var languageName = fi.Name.SafeNameWithoutExtension().TrimFast();
           if (!languageName.IsNullOrEmpty())
           {
               Languages.Add(languageName);
           }
        }
    }

    private static readonly Uri BaseDirectoryUri;
    
    public static string GetLanguageValue(string key)
    {
        // A key that is missing, or whose value is not a string, falls back to
        // DefaultLanguage.GetDefaultLang.
        return ThemedApplication.Current.Resources[key] as string ?? DefaultLanguage.GetDefaultLang(key);
    }
    
    /// <summary>
    /// Set app language
    /// </summary>
    /// <param name="oldLang">Old language name</param>
    /// <param name="newLang">New language name</param>
    public static void SetAppLanguage(string oldLang, string newLang)
    {
        bool isChangeOk = false;
        try
        {
            // A name not in the list is never loaded; the code goes straight to the
            // default-language path below. Any exception, such as a malformed XAML file, is
            // swallowed and also leads there.
            if (Languages.AnyEnumerable(x => x == newLang))
            {
                Uri langDictUri = new Uri(BaseDirectoryUri, $"Language/{newLang}.xaml");
                ResourceDictionary langDictResource = new ResourceDictionary() { Source = langDictUri };
                isChangeOk = ChangeLanguage(oldLang, langDictResource);
            }
            else if (!Languages.Contains(MainWindow.DefaultLanguage))
            {
                Languages.Add(MainWindow.DefaultLanguage);
            }
        }
        catch { }

        if (!isChangeOk)
        {
            // The default dictionary uses a relative URI rather than BaseDirectoryUri, and the
            // saved config is reset so the default language is used from then on.
            var defaultXamlUri = $"Language/{MainWindow.DefaultLanguage}.xaml";
            ResourceDictionary defaultResource = new ResourceDictionary() { Source = new Uri(defaultXamlUri, UriKind.RelativeOrAbsolute) };
            ChangeLanguage(oldLang, defaultResource);
            MainWindow.ConfigMng.Instance.Language = MainWindow.DefaultLanguage;
        }
    }

    /// <summary>
    /// Searches only the top-level merged dictionaries of resource, for the first one whose Source
    /// path contains oldResourceString as a substring. On a match it returns resource and hands the
    /// match back through the ref parameter; otherwise it returns null.
    /// </summary>
    private static ResourceDictionary GetLanguageResourceDictionary(ResourceDictionary resource,string oldResourceString,ref ResourceDictionary resourceDictionary)
    {
        bool findLang = false;
        try
        {
            foreach (ResourceDictionary res in resource.MergedDictionaries)
            {
                string path = res?.Source?.AbsolutePath;
                if (path != null && path.FastContains(oldResourceString))
                {
                    resourceDictionary = res;
                    findLang = true;
                    break;
                }
            }
        }
        catch { }
        if(!findLang) return null;
        return resource;
    }

    private static bool ChangeLanguage(string oldResourceString, ResourceDictionary newResources)
    {
        bool result = false;
        try
        {
            if (!oldResourceString.IsNullOrEmpty())
            {
                ResourceDictionary languageTmpResource = null;
                var findResource = GetLanguageResourceDictionary(ThemedApplication.Current.Resources, oldResourceString, ref languageTmpResource);
                if (findResource != null && languageTmpResource != null)
                {
                    // The new dictionary is inserted at index 0 before the old one is removed.
                    // Example: [oldLang, theme] becomes [newLang, oldLang, theme], then [newLang,
                    // theme].
                    findResource.MergedDictionaries.Insert(0, newResources);
                    findResource.MergedDictionaries.Remove(languageTmpResource);
                    result = true;
                }
            }
            if (!result)
            {
                // With no old name, or no dictionary matching it, the new one is appended at the
                // end of the merged dictionaries and nothing is removed.
                ThemedApplication.Current.Resources.MergedDictionaries.Add(newResources);
                result = true;
            }
        }
        catch
        {
            result = false;
        }
        return result;
    }
}
