/*
 * Static registry shared by all scripts: it holds the server base address, store addresses, the
 * signing secret and one reference per scene controller. Director, HelpController,
 * MainMenuController and the lobby assign themselves here in Start, so other scripts can reach
 * them without scene lookups.
 */
using UnityEngine;

public static class Controllers
{
  public static GameObject fade;
  public static string ServerAddress = "http://203.0.113.10/";
  public static string AndroidAddress = "https://market.android.com/";
  public static string iOSAddress = "http://store.apple.com";
  public static string EditorAddress = "http://www.google.com";
  public static Director director;
  public static SoundController soundController;
  public static HelpController helpController;
  public static SetBetController setBetController;
  public static PlayersListController PLController;
  public static MainMenuController mainMenuController;
  public static MultiplayerLobbyController multiplayerLobby;
  public static StoreKitUniversalController skuniversalController;
  public static BuyRoundsController buyRounsController;
  public static DeskController Desk;
  public static MultiDeskController MultiDesk;
  /// <summary>
  /// Allocated with six entries by Director.Start, so nothing may index it before that runs.
  /// </summary>
  public static bool[] AlreadyUsedCombinations;
  public static string Secret;
}
