/*
 * Runs a support panel that loads knowledge base categories and their article lists from a server,
 * shows a chosen article as HTML in a web view, and offers keyword search, refresh, email and
 * website links. The constructor starts a worker thread that shows a promotional page and then
 * calls ShowTypes, which fills type2ArticleList and binds the type list. Selecting a type fills
 * the article list from that cache, and selecting an article fetches and renders its HTML. HTTP
 * calls run on thread-pool threads, and list or web view updates made from those threads go
 * through Dispatcher.Dispatch. When a fetch fails, an alert is shown and the web view falls back
 * to the promotional page.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using System.Threading;
using quavoza.top0CameraTool.TOP0CommonTools;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Newtonsoft.Json;
using quavoza.top0CameraTool.Models.KnowledgeBase;

namespace quavoza.top0CameraTool.Views;

public partial class View_Support : ContentView
{
	/// <summary>
	/// Maps each type id to its article list; ShowTypes rebuilds it, and ShowArticleByType reads it
	/// so choosing a type needs no further request.
	/// </summary>
	Dictionary<string, List<KnowledgeBaseArticleSimpleInfo>> type2ArticleList = new Dictionary<string, List<KnowledgeBaseArticleSimpleInfo>>();
	/// <summary>
	/// True only while the constructor's first ShowTypes call runs.
	/// </summary>
	private bool isFirstLoad = false;
	/// <summary>
	/// Set once ShowTypes has bound a type list.
	/// </summary>
	private bool isLoadKnowledge = false;

	/// <summary>
	/// Static page with a centered spinner and "Loading..." text, shown while an article is being
	/// fetched.
	/// </summary>
	private HtmlWebViewSource tempHTMLWebViewSource_Loading = new HtmlWebViewSource
	{
		Html = "<!DOCTYPE html><html lang=\"en\"><head><title></title></head><style>.toast {display: flex;position: fixed;flex-direction: column;justify-content: center;align-items: center;"
        + "width: 15rem;height: 15rem;left: 50%;top: 35%;transform: translate(-50%, -50%);background-color: rgba(0,0,0,0.2);border-radius: 1rem;color: #f0f0f0;font-size: 2.5rem;}"
        + " .load {display: inline-block;margin-bottom: 1.5rem;height: 4rem;width: 4rem;border: 0.4rem solid transparent;border-top-color: white;border-left-color: white;border-bottom-color: white;animation: circle 1s infinite linear;"
		+ "-webkit-animation: circle 1s infinite linear; border-radius: 50%} @-webkit-keyframes circle {0% {transform: rotate(0deg);} 100% {transform: rotate(-360deg)}}</style><body><div class=\"toast\" id=\"toast\"><span class=\"load\"></span><span>Loading...</span></div></body></html>"
	};

	/// <summary>
	/// One reused source whose Html is replaced each time an article opens.
	/// </summary>
	private HtmlWebViewSource tempHTMLWebViewSource = new HtmlWebViewSource
	{
		Html = ""
	};

	public View_Support()
	{
		InitializeComponent();
		listView_KnowledgeBaseType.SelectionMode = ListViewSelectionMode.Single;
		listView_KnowledgeBaseList.SelectionMode = ListViewSelectionMode.Single;
		// Subscribes TOP0Init to the "CameraChange" message; that handler's body is empty.
		TOP0CameraToolMessage.RegisterNotifyEvent(TOP0Init, "CameraChange");
		// Runs on the thread pool because ShowTypes blocks on HTTP requests and Thread.Sleep.
		ThreadPool.QueueUserWorkItem((a) =>
		{
			ShowTOPAdvertise();
			// isFirstLoad wraps only this call, so the empty-response retry clause applies to the
			// initial load.
			isFirstLoad = true;
			ShowTypes();
			isFirstLoad = false;
		}, "");
	}

	private void TOP0Init()
	{
	}

	private void btn_EmailToQUAVOZA_Clicked(object? sender, EventArgs e)
	{
		// Without a mail app that can compose, an alert gives the address instead.
		if (Email.Default.IsComposeSupported)
		{
			string[] recipients = new[] {
				"support@vendor.example",
			};
			var message = new EmailMessage
			{
				To = new List<string>(recipients)
			};
			// The compose task is discarded, so the handler returns without waiting for it.
			_ = Email.Default.ComposeAsync(message);
		}
		else
		{
			TOP0CameraToolMessage.ShowAlert("Unable to open Email app, please send an email to support@vendor.example For support.", "quavoza Camera Tool", "OK", "ShowAlert");
		}
	}


	private void ShowTOPAdvertise()
    {
        // Dispatched because callers include thread-pool threads.
        Dispatcher.Dispatch(() =>
        {
            webView_KnowledgeBase.Source = new Uri(TOP0ServerHelper.top0ServerHost + "/topadvertise/index4pc.html");
        });
    }

    /// <summary>
    /// Makes at most four requests, retrying while the response lacks "typeid" and waiting 0.5 s, 1
    /// s, then 1 s. The worst case blocks the calling thread about 2.5 s plus request time.
    /// </summary>
    private void ShowTypes()
	{
		string responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/GetTypeList?hasContent=1", "");
        if ((isFirstLoad && string.IsNullOrEmpty(responseStr)) || !responseStr.Contains("typeid"))
		{
            Thread.Sleep(500);
            responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/GetTypeList?hasContent=1", "");
        }

        if ((isFirstLoad && string.IsNullOrEmpty(responseStr)) || !responseStr.Contains("typeid"))
        {
            Thread.Sleep(1000);
            responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/GetTypeList?hasContent=1", "");
        }

        if ((isFirstLoad && string.IsNullOrEmpty(responseStr)) || !responseStr.Contains("typeid"))
        {
            Thread.Sleep(1000);
            responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/GetTypeList?hasContent=1", "");
        }

        // If the last attempt still failed, the alert appears only when Support is the page in
        // view, but the fallback page is always shown.
        if (string.IsNullOrEmpty(responseStr) || !responseStr.Contains("typeid"))
		{
			if (App.currentShowEnum == App.ShowPageEnum.Support)
			{
				TOP0CameraToolMessage.ShowAlert("Failed to get knowledge base type, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
			}
            ShowTOPAdvertise();
            return;
		}

		// A body containing "typeid" can still fail here if code is not 1 or data is empty.
		KnowledgeBaseTypeContentResponse responseObj = JsonConvert.DeserializeObject<KnowledgeBaseTypeContentResponse>(responseStr);
		if (responseObj == null || responseObj.code != 1 || responseObj.data == null || responseObj.data.Count <= 0)
		{
            if (App.currentShowEnum == App.ShowPageEnum.Support)
            {
                TOP0CameraToolMessage.ShowAlert("Failed to get knowledge base type, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
            }
			ShowTOPAdvertise();
            return;
		}

		// Cleared first so types removed on the server do not stay cached after a refresh.
		type2ArticleList.Clear();
		foreach(KnowledgeBaseTypeContentObj obj in responseObj.data)
		{
			// If a type id appears twice, the later entry's list wins.
			if(type2ArticleList.ContainsKey(obj.typeid))
			{
				type2ArticleList[obj.typeid] = obj.articleList;
			}
			else
			{
                type2ArticleList.Add(obj.typeid, obj.articleList);
            }
		}

		Dispatcher.Dispatch(() =>
		{
			// Nulling both sources clears the previous type's articles and makes the type list
			// rebind even if the data object is equal.
			listView_KnowledgeBaseType.ItemsSource = null;
            listView_KnowledgeBaseList.ItemsSource = null;

			listView_KnowledgeBaseType.ItemsSource = responseObj.data;
			// Selecting the first type raises ItemSelected, which fills the article list through
			// ShowArticleByType.
			listView_KnowledgeBaseType.SelectedItem = responseObj.data[0];
		});

		isLoadKnowledge = true;
    }

	private void listView_KnowledgeBaseType_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		// Ignores deselection and items of other types.
		if (e.SelectedItem != null && e.SelectedItem is KnowledgeBaseTypeContentObj)
		{
			KnowledgeBaseTypeContentObj obj = e.SelectedItem as KnowledgeBaseTypeContentObj;
			if (!string.IsNullOrEmpty(obj.typeid))
			{
				ShowArticleByType(obj.typeid);
			}
		}
	}

	private void listView_KnowledgeBaseList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
        if (e.SelectedItem != null && e.SelectedItem is KnowledgeBaseArticleSimpleInfo)
		{
			KnowledgeBaseArticleSimpleInfo obj = e.SelectedItem as KnowledgeBaseArticleSimpleInfo;
            if (!string.IsNullOrEmpty(obj.articleid))
            {
                ShowArticleHTMLContent(obj.articleid);
            }
        }
    }

	/// <summary>
	/// Runs on the UI thread from ItemSelected, so it sets ItemsSource directly. An unknown id or
	/// an empty or null list gives an alert and the fallback page.
	/// </summary>
	private void ShowArticleByType(string typeId)
	{
		if(!type2ArticleList.ContainsKey(typeId))
		{
            TOP0CameraToolMessage.ShowAlert("Failed to get content of current knowledge base type, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
            ShowTOPAdvertise();
			return;
        }

		List<KnowledgeBaseArticleSimpleInfo> articleList = type2ArticleList[typeId];
        if (articleList == null || articleList.Count <= 0)
        {
            TOP0CameraToolMessage.ShowAlert("Failed to get content of current knowledge base type, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
            ShowTOPAdvertise();
            return;
        }

        listView_KnowledgeBaseList.ItemsSource = articleList;
    }

	private void ShowArticleHTMLContent(string articleId)
    {
		// The fetch runs off the UI thread, and the spinner is dispatched first so it appears
		// before the request blocks.
		ThreadPool.QueueUserWorkItem((a) =>
		{
			Dispatcher.Dispatch(() =>
			{
				webView_KnowledgeBase.Source = tempHTMLWebViewSource_Loading;
			});
			string responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/GetArticleInfo?articleid=" + articleId, "");
            // A quick text check rejects bodies with no article content before deserializing.
            if (string.IsNullOrEmpty(responseStr) || !responseStr.Contains("articlecontent"))
            {
                TOP0CameraToolMessage.ShowAlert("Failed to open article, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
                ShowTOPAdvertise();
                return;
            }

            KnowledgeBaseArticleHTMLContentResponse responseObj = JsonConvert.DeserializeObject<KnowledgeBaseArticleHTMLContentResponse>(responseStr);
            if (responseObj == null || responseObj.code != 1 || responseObj.data == null || string.IsNullOrEmpty(responseObj.data.articlecontent))
            {
                TOP0CameraToolMessage.ShowAlert("Failed to open article, please try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
                ShowTOPAdvertise();
                return;
            }

            Dispatcher.Dispatch(() =>
            {
                // Builds the page from the title, update time and content; articlecontent is
                // inserted as HTML, not as text.
                tempHTMLWebViewSource.Html = "<html><body><h1 align=\"center\">" + responseObj.data.articletitle
                + "</h1><p style=\"color: rgb(120, 144, 156);\"> Realese Date : " + responseObj.data.updatetime + " </p><p>"
                + responseObj.data.articlecontent + "</p></body></html>";
                // Assigning Source after changing Html makes the web view load the new page.
                webView_KnowledgeBase.Source = tempHTMLWebViewSource;
            });
        });
	}

	private void btn_Search_Clicked(object sender, EventArgs e)
	{
		// Null text stays null after the conditional call and is caught by the empty check.
		string key = txt_Search.Text?.Trim();
		if(string.IsNullOrEmpty(key))
		{
            TOP0CameraToolMessage.ShowAlert("Please enter a keyword to search", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
		}
		ThreadPool.QueueUserWorkItem((a) =>
		{
			ShowSearchList(key);
		}, "");
	}

	private void ShowSearchList(string key)
	{
        // EscapeDataString keeps spaces and symbols from breaking the query; for example "wifi
        // setup" becomes "wifi%20setup".
        string responseStr = HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/SearchArticleList?key=" + Uri.EscapeDataString(key), "");
        if (string.IsNullOrEmpty(responseStr) || !responseStr.Contains("articleid"))
        {
            TOP0CameraToolMessage.ShowAlert("No articles found. Please modify the keywords and try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }
        KnowledgeBaseSearchHTMLContentResponse responseObj = JsonConvert.DeserializeObject<KnowledgeBaseSearchHTMLContentResponse>(responseStr);
		if (responseObj == null || responseObj.code != 1 || responseObj.data == null || responseObj.data.Count <= 0)
		{
            TOP0CameraToolMessage.ShowAlert("No articles found. Please modify the keywords and try again.\r\nYou can also visit https://www.vendor.example for more content and support", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }

		// Copies only id and title into simple-info objects, so results appear in the same article
		// list and open through the same ItemSelected path.
		List<KnowledgeBaseArticleSimpleInfo> showArticleInfoList = new List<KnowledgeBaseArticleSimpleInfo>();
        foreach (var item in responseObj.data)
        {
			KnowledgeBaseArticleSimpleInfo article = new KnowledgeBaseArticleSimpleInfo();
			article.articleid = item.articleid;
			article.articletitle = item.articletitle;
			showArticleInfoList.Add(article);
        }
		Dispatcher.Dispatch(() =>
		{
			listView_KnowledgeBaseList.ItemsSource = showArticleInfoList;
		});

    }

    private void btn_Refresh_Clicked(object sender, EventArgs e)
    {
		// Refresh calls ShowTypes with isFirstLoad false, off the UI thread.
		ThreadPool.QueueUserWorkItem((a) =>
		{
			ShowTypes();
		}, "");
    }

	private void btn_GoToQUAVOZA_Clicked(object sender, EventArgs e)
	{
		Uri uri = new Uri("https://www.vendor.example");
        // The browser launch task is not awaited.
        Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
    }

    private void txt_top0SupportTeamEmail_Unfocused(object sender, FocusEventArgs e)
    {
        // Restores the fixed text each time the field loses focus, so edits never persist.
        txt_top0SupportTeamEmail.Text = "quavoza Support Team Email : support@vendor.example";
    }
}
