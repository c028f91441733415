/*
 * Holds the mod's own interface texts in five tables keyed by the game's language name and hands
 * them out by key, with English filling any gap. A Harmony postfix on the game's
 * Localization.SetupLanguage calls Use, which bumps Revision, points five current rows at the
 * chosen language and writes the menu button's text into the game's own word table through
 * reflection. Get turns a key's integer value into a table and a position and reads the current
 * rows. Relabel ties a TextMeshPro label to the menu token in the game's private label registry
 * and fills the label in, reading the word that Use put there.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace SteamFriendsTab
{
    // UI texts in the game's languages, English as the fallback; refreshed whenever
    // the game sets up a language.
    [HarmonyPatch(typeof(Localization), "SetupLanguage")]
    internal static class Texts
    {
        // Token of the menu button, added to the game's table on every language change
        internal const string MenuKey = "$steamfriends_menu";
        // English first: missing entries fall back to it
        private static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>
        {
            ["English"] = new[]
            {
                "Players", "Steam friends", "Players & invites", "Steam invite window", "Search…", "Join", "Invite", "Invited", "Not sent", "In this game", "In Valheim",
                "open game", "In another game", "Offline", "Away", "Busy", "Online", "No Steam friends yet", "No one found",
                "No network game", "The game is not open to others", "Steam is still opening the game to friends",
                "The host is not your Steam friend: no invite from here"
            },
            ["Russian"] = new[]
            {
                "Игроки", "Друзья Steam", "Игроки и приглашения", "Окно приглашения Steam", "Поиск…", "Присоединиться", "Пригласить", "Приглашён", "Не отправлено", "В этой игре", "В Valheim",
                "открытая игра", "В другой игре", "Не в сети", "Отошёл", "Не беспокоить", "В сети", "В Steam пока нет друзей", "Никого не найдено",
                "Нет сетевой игры", "Игра не открыта для других", "Steam ещё открывает игру для друзей",
                "Хост не в друзьях Steam: пригласить отсюда нельзя"
            },
            ["Ukrainian"] = new[]
            {
                "Гравці", "Друзі Steam", "Гравці та запрошення", "Вікно запрошення Steam", "Пошук…", "Приєднатися", "Запросити", "Запрошено", "Не надіслано", "У цій грі", "У Valheim",
                "відкрита гра", "В іншій грі", "Не в мережі", "Відійшов", "Не турбувати", "У мережі", "У Steam поки немає друзів", "Нікого не знайдено",
                "Немає мережевої гри", "Гра не відкрита для інших", "Steam ще відкриває гру для друзів",
                "Хост не у ваших друзях Steam: звідси запросити не можна"
            },
            ["German"] = new[]
            {
                "Spieler", "Steam-Freunde", "Spieler & Einladungen", "Steam-Einladungsfenster", "Suchen…", "Beitreten", "Einladen", "Eingeladen", "Nicht gesendet", "In diesem Spiel", "In Valheim",
                "offenes Spiel", "In einem anderen Spiel", "Offline", "Abwesend", "Beschäftigt", "Online", "Noch keine Steam-Freunde", "Niemand gefunden",
                "Kein Netzwerkspiel", "Das Spiel ist nicht für andere geöffnet", "Steam öffnet das Spiel noch für Freunde",
                "Der Host ist nicht dein Steam-Freund: Einladen von hier nicht möglich"
            },
            ["French"] = new[]
            {
                "Joueurs", "Amis Steam", "Joueurs et invitations", "Fenêtre d'invitation Steam", "Rechercher…", "Rejoindre", "Inviter", "Invité", "Non envoyé", "Dans cette partie", "Dans Valheim",
                "partie ouverte", "Dans un autre jeu", "Hors ligne", "Absent", "Occupé", "En ligne", "Aucun ami Steam pour l'instant", "Aucun résultat",
                "Pas de partie en réseau", "La partie n'est pas ouverte aux autres", "Steam ouvre encore la partie aux amis",
                "L'hôte n'est pas votre ami Steam : impossible d'inviter d'ici"
            },
            ["Italian"] = new[]
            {
                "Giocatori", "Amici di Steam", "Giocatori e inviti", "Finestra di invito di Steam", "Cerca…", "Unisciti", "Invita", "Invitato", "Non inviato", "In questa partita", "In Valheim",
                "partita aperta", "In un altro gioco", "Offline", "Assente", "Occupato", "Online", "Ancora nessun amico su Steam", "Nessun risultato",
                "Nessuna partita in rete", "La partita non è aperta agli altri", "Steam sta ancora aprendo la partita agli amici",
                "L'host non è tuo amico su Steam: impossibile invitare da qui"
            },
            ["Spanish"] = new[]
            {
                "Jugadores", "Amigos de Steam", "Jugadores e invitaciones", "Ventana de invitación de Steam", "Buscar…", "Unirse", "Invitar", "Invitado", "No enviado", "En esta partida", "En Valheim",
                "partida abierta", "En otro juego", "Desconectado", "Ausente", "Ocupado", "Conectado", "Aún no tienes amigos en Steam", "No se encontró a nadie",
                "No hay partida en red", "La partida no está abierta a otros", "Steam todavía está abriendo la partida a los amigos",
                "El anfitrión no es tu amigo de Steam: no se puede invitar desde aquí"
            },
            ["Portuguese_Brazilian"] = new[]
            {
                "Jogadores", "Amigos da Steam", "Jogadores e convites", "Janela de convite da Steam", "Pesquisar…", "Entrar", "Convidar", "Convidado", "Não enviado", "Neste jogo", "No Valheim",
                "jogo aberto", "Em outro jogo", "Offline", "Ausente", "Ocupado", "Online", "Nenhum amigo na Steam ainda", "Ninguém encontrado",
                "Sem jogo em rede", "O jogo não está aberto para outros", "A Steam ainda está abrindo o jogo para amigos",
                "O anfitrião não é seu amigo na Steam: não é possível convidar daqui"
            },
            ["Portuguese_European"] = new[]
            {
                "Jogadores", "Amigos da Steam", "Jogadores e convites", "Janela de convite da Steam", "Pesquisar…", "Juntar-se", "Convidar", "Convidado", "Não enviado", "Neste jogo", "No Valheim",
                "jogo aberto", "Noutro jogo", "Offline", "Ausente", "Ocupado", "Online", "Ainda não tens amigos na Steam", "Ninguém encontrado",
                "Sem jogo em rede", "O jogo não está aberto a outros", "A Steam ainda está a abrir o jogo aos amigos",
                "O anfitrião não é teu amigo na Steam: não é possível convidar daqui"
            },
            ["Swedish"] = new[]
            {
                "Spelare", "Steam-vänner", "Spelare och inbjudningar", "Steams inbjudningsfönster", "Sök…", "Gå med", "Bjud in", "Inbjuden", "Inte skickad", "I det här spelet", "I Valheim",
                "öppet spel", "I ett annat spel", "Offline", "Borta", "Upptagen", "Online", "Inga Steam-vänner än", "Ingen hittades",
                "Inget nätverksspel", "Spelet är inte öppet för andra", "Steam öppnar fortfarande spelet för vänner",
                "Värden är inte din Steam-vän: kan inte bjuda in härifrån"
            },
            ["Danish"] = new[]
            {
                "Spillere", "Steam-venner", "Spillere og invitationer", "Steams invitationsvindue", "Søg…", "Deltag", "Invitér", "Inviteret", "Ikke sendt", "I dette spil", "I Valheim",
                "åbent spil", "I et andet spil", "Offline", "Væk", "Optaget", "Online", "Ingen Steam-venner endnu", "Ingen fundet",
                "Intet netværksspil", "Spillet er ikke åbent for andre", "Steam åbner stadig spillet for venner",
                "Værten er ikke din Steam-ven: kan ikke invitere herfra"
            },
            ["Norwegian"] = new[]
            {
                "Spillere", "Steam-venner", "Spillere og invitasjoner", "Steams invitasjonsvindu", "Søk…", "Bli med", "Inviter", "Invitert", "Ikke sendt", "I dette spillet", "I Valheim",
                "åpent spill", "I et annet spill", "Frakoblet", "Borte", "Opptatt", "Pålogget", "Ingen Steam-venner ennå", "Ingen funnet",
                "Ikke noe nettverksspill", "Spillet er ikke åpent for andre", "Steam åpner fortsatt spillet for venner",
                "Verten er ikke Steam-vennen din: kan ikke invitere herfra"
            },
            ["Finnish"] = new[]
            {
                "Pelaajat", "Steam-kaverit", "Pelaajat ja kutsut", "Steamin kutsuikkuna", "Hae…", "Liity", "Kutsu", "Kutsuttu", "Ei lähetetty", "Tässä pelissä", "Valheimissa",
                "avoin peli", "Toisessa pelissä", "Offline", "Poissa", "Varattu", "Online", "Ei vielä Steam-kavereita", "Ketään ei löytynyt",
                "Ei verkkopeliä", "Peli ei ole avoinna muille", "Steam avaa vielä peliä kavereille", "Isäntä ei ole Steam-kaverisi: täältä ei voi kutsua"
            },
            ["Icelandic"] = new[]
            {
                "Spilarar", "Steam-vinir", "Spilarar og boð", "Boðsgluggi Steam", "Leita…", "Taka þátt", "Bjóða", "Boðið", "Ekki sent", "Í þessum leik", "Í Valheim",
                "opinn leikur", "Í öðrum leik", "Ótengdur", "Fjarverandi", "Upptekinn", "Tengdur", "Engir Steam-vinir enn", "Enginn fannst",
                "Enginn netleikur", "Leikurinn er ekki opinn öðrum", "Steam er enn að opna leikinn fyrir vinum",
                "Gestgjafinn er ekki Steam-vinur þinn: ekki hægt að bjóða héðan"
            },
            ["Dutch"] = new[]
            {
                "Spelers", "Steam-vrienden", "Spelers en uitnodigingen", "Steam-uitnodigingsvenster", "Zoeken…", "Meedoen", "Uitnodigen", "Uitgenodigd", "Niet verzonden", "In dit spel", "In Valheim",
                "open spel", "In een ander spel", "Offline", "Afwezig", "Bezet", "Online", "Nog geen Steam-vrienden", "Niemand gevonden",
                "Geen netwerkspel", "Het spel is niet open voor anderen", "Steam opent het spel nog voor vrienden",
                "De host is geen Steam-vriend van je: uitnodigen kan hier niet"
            },
            ["Polish"] = new[]
            {
                "Gracze", "Znajomi ze Steam", "Gracze i zaproszenia", "Okno zaproszeń Steam", "Szukaj…", "Dołącz", "Zaproś", "Zaproszono", "Nie wysłano", "W tej grze", "W Valheim",
                "otwarta gra", "W innej grze", "Niedostępny", "Zaraz wracam", "Zajęty", "Dostępny", "Brak znajomych na Steamie", "Nikogo nie znaleziono",
                "Brak gry sieciowej", "Gra nie jest otwarta dla innych", "Steam wciąż otwiera grę dla znajomych",
                "Host nie jest twoim znajomym na Steamie: nie można stąd zaprosić"
            },
            ["Czech"] = new[]
            {
                "Hráči", "Přátelé ze Steamu", "Hráči a pozvánky", "Okno pozvánek Steamu", "Hledat…", "Připojit se", "Pozvat", "Pozván", "Neodesláno", "V této hře", "Ve Valheimu",
                "otevřená hra", "V jiné hře", "Offline", "Pryč", "Zaneprázdněn", "Online", "Zatím žádní přátelé na Steamu", "Nikdo nenalezen",
                "Žádná síťová hra", "Hra není otevřená pro ostatní", "Steam ještě otevírá hru přátelům",
                "Hostitel není váš přítel na Steamu: odsud pozvat nelze"
            },
            ["Slovak"] = new[]
            {
                "Hráči", "Priatelia zo Steamu", "Hráči a pozvánky", "Okno pozvánok Steamu", "Hľadať…", "Pripojiť sa", "Pozvať", "Pozvaný", "Neodoslané", "V tejto hre", "Vo Valheime",
                "otvorená hra", "V inej hre", "Offline", "Preč", "Zaneprázdnený", "Online", "Zatiaľ žiadni priatelia na Steame", "Nikto sa nenašiel",
                "Žiadna sieťová hra", "Hra nie je otvorená pre ostatných", "Steam ešte otvára hru priateľom",
                "Hostiteľ nie je váš priateľ na Steame: odtiaľto pozvať nemožno"
            },
            ["Hungarian"] = new[]
            {
                "Játékosok", "Steam-barátok", "Játékosok és meghívók", "Steam meghívóablak", "Keresés…", "Csatlakozás", "Meghívás", "Meghívva", "Nem elküldve", "Ebben a játékban", "Valheimben",
                "nyitott játék", "Másik játékban", "Offline", "Távol", "Elfoglalt", "Online", "Még nincsenek Steam-barátok", "Nincs találat",
                "Nincs hálózati játék", "A játék nincs megnyitva mások előtt", "A Steam még megnyitja a játékot a barátoknak",
                "A házigazda nem Steam-barátod: innen nem lehet meghívni"
            },
            ["Romanian"] = new[]
            {
                "Jucători", "Prieteni Steam", "Jucători și invitații", "Fereastra de invitații Steam", "Caută…", "Alătură-te", "Invită", "Invitat", "Netrimis", "În acest joc", "În Valheim",
                "joc deschis", "În alt joc", "Deconectat", "Plecat", "Ocupat", "Conectat", "Încă nu ai prieteni pe Steam", "Nu s-a găsit nimeni",
                "Niciun joc în rețea", "Jocul nu este deschis pentru alții", "Steam încă deschide jocul pentru prieteni",
                "Gazda nu este prietenul tău pe Steam: nu poți invita de aici"
            },
            ["Bulgarian"] = new[]
            {
                "Играчи", "Приятели в Steam", "Играчи и покани", "Прозорец за покани на Steam", "Търсене…", "Присъедини се", "Покани", "Поканен", "Не е изпратено", "В тази игра", "Във Valheim",
                "отворена игра", "В друга игра", "Офлайн", "Отсъства", "Зает", "На линия", "Все още нямате приятели в Steam", "Никой не е намерен",
                "Няма мрежова игра", "Играта не е отворена за други", "Steam все още отваря играта за приятели",
                "Домакинът не е ваш приятел в Steam: оттук не може да се кани"
            },
            ["Macedonian"] = new[]
            {
                "Играчи", "Пријатели на Steam", "Играчи и покани", "Прозорец за покани на Steam", "Пребарај…", "Приклучи се", "Покани", "Поканет", "Не е испратено", "Во оваа игра", "Во Valheim",
                "отворена игра", "Во друга игра", "Офлајн", "Отсутен", "Зафатен", "Онлајн", "Сè уште немате пријатели на Steam", "Никој не е пронајден",
                "Нема мрежна игра", "Играта не е отворена за други", "Steam сè уште ја отвора играта за пријателите",
                "Домаќинот не ви е пријател на Steam: оттука не може да се покани"
            },
            ["Serbian"] = new[]
            {
                "Igrači", "Steam prijatelji", "Igrači i pozivnice", "Steam prozor za pozivnice", "Pretraga…", "Pridruži se", "Pozovi", "Pozvan", "Nije poslato", "U ovoj igri", "U Valheimu",
                "otvorena igra", "U drugoj igri", "Van mreže", "Odsutan", "Zauzet", "Na mreži", "Još nemate Steam prijatelja", "Niko nije pronađen",
                "Nema mrežne igre", "Igra nije otvorena za druge", "Steam još otvara igru za prijatelje",
                "Domaćin vam nije Steam prijatelj: odavde ne možete pozvati"
            },
            ["Croatian"] = new[]
            {
                "Igrači", "Steam prijatelji", "Igrači i pozivnice", "Steamov prozor za pozivnice", "Pretraži…", "Pridruži se", "Pozovi", "Pozvan", "Nije poslano", "U ovoj igri", "U Valheimu",
                "otvorena igra", "U drugoj igri", "Izvan mreže", "Odsutan", "Zauzet", "Na mreži", "Još nemate Steam prijatelja", "Nitko nije pronađen",
                "Nema mrežne igre", "Igra nije otvorena za druge", "Steam još otvara igru prijateljima",
                "Domaćin vam nije Steam prijatelj: odavde ne možete pozvati"
            },
            ["Turkish"] = new[]
            {
                "Oyuncular", "Steam Arkadaşları", "Oyuncular ve Davetler", "Steam Davet Penceresi", "Ara…", "Katıl", "Davet Et", "Davet edildi", "Gönderilmedi", "Bu oyunda", "Valheim'da",
                "açık oyun", "Başka bir oyunda", "Çevrimdışı", "Uzakta", "Meşgul", "Çevrimiçi", "Henüz Steam arkadaşı yok", "Kimse bulunamadı",
                "Ağ oyunu yok", "Oyun başkalarına açık değil", "Steam oyunu hâlâ arkadaşlara açıyor", "Ev sahibi Steam arkadaşın değil: buradan davet edilemez"
            },
            ["Lithuanian"] = new[]
            {
                "Žaidėjai", "Steam draugai", "Žaidėjai ir kvietimai", "Steam kvietimų langas", "Ieškoti…", "Prisijungti", "Pakviesti", "Pakviestas", "Neišsiųsta", "Šiame žaidime",
                "Žaidžia Valheim", "atviras žaidimas", "Kitame žaidime", "Neprisijungęs", "Pasitraukęs", "Užsiėmęs", "Prisijungęs", "Steam draugų dar nėra", "Nieko nerasta",
                "Nėra tinklo žaidimo", "Žaidimas neatviras kitiems", "Steam dar atveria žaidimą draugams", "Šeimininkas nėra jūsų Steam draugas: iš čia pakviesti negalima"
            },
            ["Latvian"] = new[]
            {
                "Spēlētāji", "Steam draugi", "Spēlētāji un ielūgumi", "Steam ielūgumu logs", "Meklēt…", "Pievienoties", "Uzaicināt", "Uzaicināts", "Nav nosūtīts", "Šajā spēlē", "Spēlē Valheim",
                "atvērta spēle", "Citā spēlē", "Bezsaistē", "Prom", "Aizņemts", "Tiešsaistē", "Vēl nav Steam draugu", "Neviens nav atrasts",
                "Nav tīkla spēles", "Spēle nav atvērta citiem", "Steam vēl atver spēli draugiem", "Saimnieks nav jūsu Steam draugs: no šejienes uzaicināt nevar"
            },
            ["Greek"] = new[]
            {
                "Παίκτες", "Φίλοι Steam", "Παίκτες και προσκλήσεις", "Παράθυρο προσκλήσεων Steam", "Αναζήτηση…", "Συμμετοχή", "Πρόσκληση", "Προσκλήθηκε", "Δεν στάλθηκε", "Σε αυτό το παιχνίδι", "Στο Valheim",
                "ανοιχτό παιχνίδι", "Σε άλλο παιχνίδι", "Εκτός σύνδεσης", "Απών", "Απασχολημένος", "Σε σύνδεση", "Δεν έχετε ακόμη φίλους στο Steam", "Δεν βρέθηκε κανείς",
                "Δεν υπάρχει δικτυακό παιχνίδι", "Το παιχνίδι δεν είναι ανοιχτό σε άλλους", "Το Steam ανοίγει ακόμη το παιχνίδι στους φίλους", "Ο οικοδεσπότης δεν είναι φίλος σας στο Steam: δεν γίνεται πρόσκληση από εδώ"
            },
            ["Georgian"] = new[]
            {
                "მოთამაშეები", "Steam-ის მეგობრები", "მოთამაშეები და მოწვევები", "Steam-ის მოწვევის ფანჯარა", "ძიება…", "შეერთება", "მოწვევა", "მოწვეულია", "არ გაიგზავნა", "ამ თამაშში", "Valheim-ში",
                "ღია თამაში", "სხვა თამაშში", "ხაზგარეშე", "არ არის ადგილზე", "დაკავებულია", "ხაზზე", "Steam-ში ჯერ მეგობრები არ გყავთ", "ვერავინ მოიძებნა",
                "ქსელური თამაში არ არის", "თამაში სხვებისთვის ღია არ არის", "Steam ჯერ კიდევ ხსნის თამაშს მეგობრებისთვის", "მასპინძელი თქვენი Steam-მეგობარი არ არის: აქედან მოწვევა შეუძლებელია"
            },
            ["Chinese"] = new[]
            {
                "玩家", "Steam 好友", "玩家与邀请", "Steam 邀请窗口", "搜索…", "加入", "邀请", "已邀请", "未发送", "在本游戏中", "在 Valheim 中",
                "开放的游戏", "在其他游戏中", "离线", "离开", "忙碌", "在线", "Steam 上还没有好友", "未找到任何人",
                "没有联机游戏", "游戏未对他人开放", "Steam 仍在向好友开放游戏", "主机不是你的 Steam 好友：无法从这里邀请"
            },
            ["Chinese_Trad"] = new[]
            {
                "玩家", "Steam 好友", "玩家與邀請", "Steam 邀請視窗", "搜尋…", "加入", "邀請", "已邀請", "未傳送", "在本遊戲中", "在 Valheim 中",
                "開放的遊戲", "在其他遊戲中", "離線", "離開", "忙碌", "線上", "Steam 上還沒有好友", "找不到任何人",
                "沒有連線遊戲", "遊戲未對他人開放", "Steam 仍在向好友開放遊戲", "主機不是你的 Steam 好友：無法從這裡邀請"
            },
            ["Japanese"] = new[]
            {
                "プレイヤー", "Steamフレンド", "プレイヤーと招待", "Steam招待ウィンドウ", "検索…", "参加", "招待", "招待済み", "送信失敗", "このゲーム内", "Valheimをプレイ中",
                "公開ゲーム", "他のゲームをプレイ中", "オフライン", "離席中", "取り込み中", "オンライン", "Steamフレンドはまだいません", "見つかりません",
                "ネットワークゲームではありません", "ゲームが他のプレイヤーに公開されていません", "Steamがフレンドへの公開を準備中です", "ホストがSteamフレンドではないため、ここから招待できません"
            },
            ["Korean"] = new[]
            {
                "플레이어", "Steam 친구", "플레이어 및 초대", "Steam 초대 창", "검색…", "참가", "초대", "초대함", "전송 실패", "이 게임에 있음", "Valheim 플레이 중",
                "공개 게임", "다른 게임 중", "오프라인", "자리 비움", "다른 용무 중", "온라인", "아직 Steam 친구가 없습니다", "찾은 사람이 없습니다",
                "네트워크 게임이 아닙니다", "게임이 다른 사람에게 열려 있지 않습니다", "Steam이 아직 친구에게 게임을 여는 중입니다", "호스트가 Steam 친구가 아니어서 여기서 초대할 수 없습니다"
            },
            ["Hindi"] = new[]
            {
                "खिलाड़ी", "Steam मित्र", "खिलाड़ी और आमंत्रण", "Steam आमंत्रण विंडो", "खोजें…", "शामिल हों", "आमंत्रित करें", "आमंत्रित", "नहीं भेजा गया", "इस खेल में", "Valheim में",
                "खुला खेल", "दूसरे खेल में", "ऑफ़लाइन", "दूर", "व्यस्त", "ऑनलाइन", "Steam पर अभी कोई मित्र नहीं", "कोई नहीं मिला",
                "कोई नेटवर्क खेल नहीं", "खेल दूसरों के लिए खुला नहीं है", "Steam अभी भी मित्रों के लिए खेल खोल रहा है", "होस्ट आपका Steam मित्र नहीं है: यहाँ से आमंत्रण नहीं भेजा जा सकता"
            },
            ["Thai"] = new[]
            {
                "ผู้เล่น", "เพื่อนใน Steam", "ผู้เล่นและคำเชิญ", "หน้าต่างคำเชิญของ Steam", "ค้นหา…", "เข้าร่วม", "เชิญ", "เชิญแล้ว", "ส่งไม่สำเร็จ", "อยู่ในเกมนี้", "อยู่ใน Valheim",
                "เกมที่เปิดอยู่", "อยู่ในเกมอื่น", "ออฟไลน์", "ไม่อยู่", "ไม่ว่าง", "ออนไลน์", "ยังไม่มีเพื่อนใน Steam", "ไม่พบใคร",
                "ไม่มีเกมเครือข่าย", "เกมไม่ได้เปิดให้ผู้อื่น", "Steam กำลังเปิดเกมให้เพื่อน", "โฮสต์ไม่ใช่เพื่อนใน Steam ของคุณ: เชิญจากที่นี่ไม่ได้"
            }
        };

        /// <summary>
        /// Second band of texts, reached by keys 23 to 29. Get subtracts 23, so key 27 becomes
        /// position 4, "Different game version: {0}" in English. Entries are picked by position
        /// alone, so each language row must keep the English order. A row that stops early, or
        /// holds an empty string at some position, gets the English entry at that spot instead.
        /// Entries with {0} are composite format strings, and each translation keeps that same
        /// placeholder so one argument fits whatever language is current.
        /// </summary>
        private static readonly Dictionary<string, string[]> table2 = new Dictionary<string, string[]>
        {
            ["English"] = new[]
            {
                "Playing: {0}", "Your friend is playing another game", "Your friend is not in a game right now",
                "Your friend's game is closed to others (single player or hidden)", "Different game version: {0}",
                "Password-protected server: the game will ask for it", "Show friends my world and server"
            },
            ["Russian"] = new[]
            {
                "Играет: {0}", "Друг играет в другую игру", "Друг сейчас не в игре",
                "Игра друга закрыта для входа (одиночная или скрыта)", "Другая версия игры: {0}",
                "Сервер с паролем: игра спросит его", "Показывать друзьям мой мир и сервер"
            },
            ["Ukrainian"] = new[]
            {
                "Грає: {0}", "Друг грає в іншу гру", "Друг зараз не в грі",
                "Гра друга закрита для входу (одиночна або прихована)", "Інша версія гри: {0}",
                "Сервер із паролем: гра його запитає", "Показувати друзям мій світ і сервер"
            },
            ["German"] = new[]
            {
                "Spielt: {0}", "Dein Freund spielt ein anderes Spiel", "Dein Freund ist gerade nicht im Spiel",
                "Das Spiel deines Freundes ist nicht offen (Einzelspieler oder verborgen)", "Andere Spielversion: {0}",
                "Server mit Passwort: Das Spiel fragt danach", "Freunden meine Welt und meinen Server zeigen"
            },
            ["French"] = new[]
            {
                "Joue à : {0}", "Votre ami joue à un autre jeu", "Votre ami n'est pas en jeu",
                "La partie de votre ami est fermée (solo ou masquée)", "Autre version du jeu : {0}",
                "Serveur avec mot de passe : le jeu le demandera", "Montrer mon monde et mon serveur aux amis"
            },
            ["Italian"] = new[]
            {
                "Gioca a: {0}", "Il tuo amico gioca a un altro gioco", "Il tuo amico non è in gioco",
                "La partita del tuo amico è chiusa (giocatore singolo o nascosta)", "Versione del gioco diversa: {0}",
                "Server con password: il gioco la chiederà", "Mostra agli amici il mio mondo e server"
            },
            ["Spanish"] = new[]
            {
                "Jugando a: {0}", "Tu amigo juega a otro juego", "Tu amigo no está en una partida",
                "La partida de tu amigo está cerrada (un jugador u oculta)", "Otra versión del juego: {0}",
                "Servidor con contraseña: el juego la pedirá", "Mostrar a mis amigos mi mundo y servidor"
            },
            ["Portuguese_Brazilian"] = new[]
            {
                "Jogando: {0}", "Seu amigo está jogando outro jogo", "Seu amigo não está em um jogo agora",
                "O jogo do seu amigo está fechado (um jogador ou oculto)", "Outra versão do jogo: {0}",
                "Servidor com senha: o jogo vai pedir", "Mostrar aos amigos meu mundo e servidor"
            },
            ["Portuguese_European"] = new[]
            {
                "A jogar: {0}", "O teu amigo está a jogar outro jogo", "O teu amigo não está num jogo",
                "O jogo do teu amigo está fechado (um jogador ou oculto)", "Outra versão do jogo: {0}",
                "Servidor com palavra-passe: o jogo vai pedi-la", "Mostrar aos amigos o meu mundo e servidor"
            },
            ["Swedish"] = new[]
            {
                "Spelar: {0}", "Din vän spelar ett annat spel", "Din vän är inte i ett spel just nu",
                "Din väns spel är stängt (enspelare eller dolt)", "Annan spelversion: {0}",
                "Server med lösenord: spelet frågar efter det", "Visa vänner min värld och server"
            },
            ["Danish"] = new[]
            {
                "Spiller: {0}", "Din ven spiller et andet spil", "Din ven er ikke i et spil lige nu",
                "Din vens spil er lukket (enkeltspiller eller skjult)", "Anden spilversion: {0}",
                "Server med adgangskode: spillet spørger efter den", "Vis venner min verden og server"
            },
            ["Norwegian"] = new[]
            {
                "Spiller: {0}", "Vennen din spiller et annet spill", "Vennen din er ikke i et spill nå",
                "Vennens spill er stengt (enspiller eller skjult)", "Annen spillversjon: {0}",
                "Server med passord: spillet spør etter det", "Vis venner min verden og server"
            },
            ["Finnish"] = new[]
            {
                "Pelaa: {0}", "Kaverisi pelaa toista peliä", "Kaverisi ei ole nyt pelissä",
                "Kaverin peli on suljettu (yksinpeli tai piilotettu)", "Eri pelin versio: {0}",
                "Palvelimella on salasana: peli kysyy sitä", "Näytä kavereille maailmani ja palvelimeni"
            },
            ["Icelandic"] = new[]
            {
                "Spilar: {0}", "Vinur þinn spilar annan leik", "Vinur þinn er ekki í leik núna",
                "Leikur vinar þíns er lokaður (einn spilari eða falinn)", "Önnur útgáfa leiksins: {0}",
                "Þjónn með lykilorði: leikurinn biður um það", "Sýna vinum heiminn minn og þjóninn"
            },
            ["Dutch"] = new[]
            {
                "Speelt: {0}", "Je vriend speelt een ander spel", "Je vriend zit nu niet in een spel",
                "Het spel van je vriend is gesloten (singleplayer of verborgen)", "Andere spelversie: {0}",
                "Server met wachtwoord: het spel vraagt erom", "Vrienden mijn wereld en server tonen"
            },
            ["Polish"] = new[]
            {
                "Gra w: {0}", "Znajomy gra w inną grę", "Znajomy nie jest teraz w grze",
                "Gra znajomego jest zamknięta (tryb jednoosobowy lub ukryta)", "Inna wersja gry: {0}",
                "Serwer z hasłem: gra o nie zapyta", "Pokazuj znajomym mój świat i serwer"
            },
            ["Czech"] = new[]
            {
                "Hraje: {0}", "Přítel hraje jinou hru", "Přítel teď není ve hře",
                "Hra přítele je uzavřená (pro jednoho hráče nebo skrytá)", "Jiná verze hry: {0}",
                "Server s heslem: hra se na něj zeptá", "Ukazovat přátelům můj svět a server"
            },
            ["Slovak"] = new[]
            {
                "Hrá: {0}", "Priateľ hrá inú hru", "Priateľ teraz nie je v hre",
                "Hra priateľa je uzavretá (pre jedného hráča alebo skrytá)", "Iná verzia hry: {0}",
                "Server s heslom: hra sa naň opýta", "Ukazovať priateľom môj svet a server"
            },
            ["Hungarian"] = new[]
            {
                "Játszik: {0}", "A barátod másik játékkal játszik", "A barátod most nincs játékban",
                "A barátod játéka zárt (egyjátékos vagy rejtett)", "Eltérő játékverzió: {0}",
                "Jelszavas szerver: a játék megkérdezi", "Barátoknak megmutatni a világomat és szerveremet"
            },
            ["Romanian"] = new[]
            {
                "Joacă: {0}", "Prietenul tău joacă alt joc", "Prietenul tău nu este acum într-un joc",
                "Jocul prietenului este închis (single player sau ascuns)", "Altă versiune a jocului: {0}",
                "Server cu parolă: jocul o va cere", "Arată prietenilor lumea și serverul meu"
            },
            ["Bulgarian"] = new[]
            {
                "Играе: {0}", "Приятелят ви играе друга игра", "Приятелят ви не е в игра в момента",
                "Играта на приятеля е затворена (самостоятелна или скрита)", "Друга версия на играта: {0}",
                "Сървър с парола: играта ще я поиска", "Показвай на приятелите моя свят и сървър"
            },
            ["Macedonian"] = new[]
            {
                "Игра: {0}", "Пријателот игра друга игра", "Пријателот моментално не е во игра",
                "Играта на пријателот е затворена (поединечна или скриена)", "Друга верзија на играта: {0}",
                "Сервер со лозинка: играта ќе ја побара", "Покажувај им на пријателите мојот свет и сервер"
            },
            ["Serbian"] = new[]
            {
                "Igra: {0}", "Prijatelj igra drugu igru", "Prijatelj trenutno nije u igri",
                "Igra prijatelja je zatvorena (za jednog igrača ili skrivena)", "Druga verzija igre: {0}",
                "Server sa lozinkom: igra će je tražiti", "Prikaži prijateljima moj svet i server"
            },
            ["Croatian"] = new[]
            {
                "Igra: {0}", "Prijatelj igra drugu igru", "Prijatelj trenutačno nije u igri",
                "Igra prijatelja je zatvorena (za jednog igrača ili skrivena)", "Druga verzija igre: {0}",
                "Poslužitelj s lozinkom: igra će je tražiti", "Prikaži prijateljima moj svijet i poslužitelj"
            },
            ["Turkish"] = new[]
            {
                "Oynuyor: {0}", "Arkadaşın başka bir oyun oynuyor", "Arkadaşın şu an oyunda değil",
                "Arkadaşının oyunu kapalı (tek oyunculu veya gizli)", "Farklı oyun sürümü: {0}",
                "Şifreli sunucu: oyun şifreyi soracak", "Arkadaşlarıma dünyamı ve sunucumu göster"
            },
            ["Lithuanian"] = new[]
            {
                "Žaidžia: {0}", "Draugas žaidžia kitą žaidimą", "Draugas dabar nežaidžia",
                "Draugo žaidimas uždarytas (vieno žaidėjo arba paslėptas)", "Kita žaidimo versija: {0}",
                "Serveris su slaptažodžiu: žaidimas jo paklaus", "Rodyti draugams mano pasaulį ir serverį"
            },
            ["Latvian"] = new[]
            {
                "Spēlē: {0}", "Draugs spēlē citu spēli", "Draugs pašlaik nav spēlē",
                "Drauga spēle ir slēgta (viena spēlētāja vai paslēpta)", "Cita spēles versija: {0}",
                "Serveris ar paroli: spēle to pajautās", "Rādīt draugiem manu pasauli un serveri"
            },
            ["Greek"] = new[]
            {
                "Παίζει: {0}", "Ο φίλος σας παίζει άλλο παιχνίδι", "Ο φίλος σας δεν είναι τώρα σε παιχνίδι",
                "Το παιχνίδι του φίλου σας είναι κλειστό (μονός παίκτης ή κρυφό)", "Διαφορετική έκδοση παιχνιδιού: {0}",
                "Διακομιστής με κωδικό: το παιχνίδι θα τον ζητήσει", "Εμφάνιση του κόσμου και του διακομιστή μου στους φίλους"
            },
            ["Georgian"] = new[]
            {
                "თამაშობს: {0}", "მეგობარი სხვა თამაშს თამაშობს", "მეგობარი ახლა თამაშში არ არის",
                "მეგობრის თამაში დახურულია (ერთი მოთამაშის ან დამალული)", "თამაშის სხვა ვერსია: {0}",
                "სერვერი პაროლით: თამაში მას მოითხოვს", "მეგობრებს ჩემი სამყარო და სერვერი აჩვენე"
            },
            ["Chinese"] = new[]
            {
                "正在玩：{0}", "好友正在玩其他游戏", "好友当前不在游戏中", "好友的游戏未开放（单人或已隐藏）",
                "游戏版本不同：{0}", "服务器有密码：游戏会要求输入", "向好友显示我的世界和服务器"
            },
            ["Chinese_Trad"] = new[]
            {
                "正在玩：{0}", "好友正在玩其他遊戲", "好友目前不在遊戲中", "好友的遊戲未開放（單人或已隱藏）",
                "遊戲版本不同：{0}", "伺服器有密碼：遊戲會要求輸入", "向好友顯示我的世界和伺服器"
            },
            ["Japanese"] = new[]
            {
                "プレイ中：{0}", "フレンドは他のゲームをプレイ中です", "フレンドは現在ゲーム中ではありません",
                "フレンドのゲームは参加できません（シングルまたは非公開）", "ゲームのバージョンが違います：{0}",
                "パスワード付きサーバー：ゲームが入力を求めます", "フレンドに自分のワールドとサーバーを表示"
            },
            ["Korean"] = new[]
            {
                "플레이 중: {0}", "친구가 다른 게임을 하고 있습니다", "친구가 지금 게임 중이 아닙니다",
                "친구의 게임이 닫혀 있습니다(싱글 또는 숨김)", "게임 버전이 다릅니다: {0}",
                "비밀번호 서버: 게임이 비밀번호를 묻습니다", "친구에게 내 월드와 서버 표시"
            },
            ["Hindi"] = new[]
            {
                "खेल रहे हैं: {0}", "मित्र दूसरा खेल खेल रहा है", "मित्र अभी किसी खेल में नहीं है",
                "मित्र का खेल बंद है (एकल या छिपा हुआ)", "खेल का अलग संस्करण: {0}",
                "पासवर्ड वाला सर्वर: खेल इसे पूछेगा", "मित्रों को मेरी दुनिया और सर्वर दिखाएँ"
            },
            ["Thai"] = new[]
            {
                "กำลังเล่น: {0}", "เพื่อนกำลังเล่นเกมอื่น", "เพื่อนไม่ได้อยู่ในเกมตอนนี้",
                "เกมของเพื่อนปิดอยู่ (เล่นคนเดียวหรือซ่อน)", "เวอร์ชันเกมต่างกัน: {0}",
                "เซิร์ฟเวอร์มีรหัสผ่าน: เกมจะถาม", "แสดงโลกและเซิร์ฟเวอร์ของฉันให้เพื่อน"
            }
        };

        /// <summary>
        /// Third band, keys 30 to 43, with fourteen English entries. Key 36 minus 30 gives position
        /// 6, "World: {0}". Key 39 gives position 9, the lowercase "host", and translations set
        /// capitals by their own rules, as the German "Host" shows. The band has to end where the
        /// fourth begins. Get sends every key from 44 on to the fourth table, so a fifteenth entry
        /// added here would never be read.
        /// </summary>
        private static readonly Dictionary<string, string[]> table3 = new Dictionary<string, string[]>
        {
            ["English"] = new[]
            {
                "Create a party", "Leave the party", "Invite via Steam", "Ready", "Start", "Join the host", "World: {0}", "Password (optional)", "Message…", "host",
                "Call a friend", "No worlds", "Party", "Waiting for the host"
            },
            ["Russian"] = new[]
            {
                "Создать отряд", "Покинуть отряд", "Позвать через Steam", "Готов", "Начать", "Войти к хосту", "Мир: {0}", "Пароль (не обязательно)", "Сообщение…", "хост",
                "Позвать друга", "Нет миров", "Отряд", "Ждём хоста"
            },
            ["Ukrainian"] = new[]
            {
                "Створити загін", "Покинути загін", "Покликати через Steam", "Готовий", "Почати", "Увійти до хоста", "Світ: {0}", "Пароль (не обов'язково)", "Повідомлення…", "хост",
                "Покликати друга", "Немає світів", "Загін", "Чекаємо на хоста"
            },
            ["German"] = new[]
            {
                "Trupp gründen", "Trupp verlassen", "Über Steam einladen", "Bereit", "Starten", "Zum Host", "Welt: {0}", "Passwort (optional)", "Nachricht…", "Host",
                "Freund rufen", "Keine Welten", "Trupp", "Warten auf den Host"
            },
            ["French"] = new[]
            {
                "Créer un groupe", "Quitter le groupe", "Inviter via Steam", "Prêt", "Lancer", "Rejoindre l'hôte", "Monde : {0}", "Mot de passe (facultatif)", "Message…", "hôte",
                "Appeler un ami", "Aucun monde", "Groupe", "En attente de l'hôte"
            },
            ["Italian"] = new[]
            {
                "Crea un gruppo", "Lascia il gruppo", "Invita tramite Steam", "Pronto", "Inizia", "Raggiungi l'host", "Mondo: {0}", "Password (facoltativa)", "Messaggio…", "host",
                "Chiama un amico", "Nessun mondo", "Gruppo", "In attesa dell'host"
            },
            ["Spanish"] = new[]
            {
                "Crear grupo", "Salir del grupo", "Invitar por Steam", "Listo", "Empezar", "Unirse al anfitrión", "Mundo: {0}", "Contraseña (opcional)", "Mensaje…", "anfitrión",
                "Llamar a un amigo", "No hay mundos", "Grupo", "Esperando al anfitrión"
            },
            ["Portuguese_Brazilian"] = new[]
            {
                "Criar grupo", "Sair do grupo", "Convidar pela Steam", "Pronto", "Iniciar", "Entrar no anfitrião", "Mundo: {0}", "Senha (opcional)", "Mensagem…", "anfitrião",
                "Chamar um amigo", "Nenhum mundo", "Grupo", "Aguardando o anfitrião"
            },
            ["Portuguese_European"] = new[]
            {
                "Criar grupo", "Sair do grupo", "Convidar pela Steam", "Pronto", "Começar", "Juntar-se ao anfitrião", "Mundo: {0}", "Palavra-passe (opcional)", "Mensagem…", "anfitrião",
                "Chamar um amigo", "Nenhum mundo", "Grupo", "À espera do anfitrião"
            },
            ["Swedish"] = new[]
            {
                "Skapa ett lag", "Lämna laget", "Bjud in via Steam", "Redo", "Starta", "Gå till värden", "Värld: {0}", "Lösenord (valfritt)", "Meddelande…", "värd",
                "Kalla på en vän", "Inga världar", "Lag", "Väntar på värden"
            },
            ["Danish"] = new[]
            {
                "Opret et hold", "Forlad holdet", "Invitér via Steam", "Klar", "Start", "Gå til værten", "Verden: {0}", "Adgangskode (valgfri)", "Besked…", "vært",
                "Kald på en ven", "Ingen verdener", "Hold", "Venter på værten"
            },
            ["Norwegian"] = new[]
            {
                "Lag et følge", "Forlat følget", "Inviter via Steam", "Klar", "Start", "Bli med verten", "Verden: {0}", "Passord (valgfritt)", "Melding…", "vert",
                "Kall på en venn", "Ingen verdener", "Følge", "Venter på verten"
            },
            ["Finnish"] = new[]
            {
                "Luo ryhmä", "Poistu ryhmästä", "Kutsu Steamin kautta", "Valmis", "Aloita", "Liity isännän peliin", "Maailma: {0}", "Salasana (valinnainen)", "Viesti…", "isäntä",
                "Kutsu kaveri", "Ei maailmoja", "Ryhmä", "Odotetaan isäntää"
            },
            ["Icelandic"] = new[]
            {
                "Stofna hóp", "Yfirgefa hópinn", "Bjóða í gegnum Steam", "Tilbúinn", "Hefja", "Fara til gestgjafans", "Heimur: {0}", "Lykilorð (valfrjálst)", "Skilaboð…", "gestgjafi",
                "Kalla á vin", "Engir heimar", "Hópur", "Beðið eftir gestgjafa"
            },
            ["Dutch"] = new[]
            {
                "Groep maken", "Groep verlaten", "Uitnodigen via Steam", "Klaar", "Starten", "Naar de host", "Wereld: {0}", "Wachtwoord (optioneel)", "Bericht…", "host",
                "Vriend roepen", "Geen werelden", "Groep", "Wachten op de host"
            },
            ["Polish"] = new[]
            {
                "Utwórz drużynę", "Opuść drużynę", "Zaproś przez Steam", "Gotowy", "Rozpocznij", "Dołącz do hosta", "Świat: {0}", "Hasło (opcjonalne)", "Wiadomość…", "host",
                "Zawołaj znajomego", "Brak światów", "Drużyna", "Czekamy na hosta"
            },
            ["Czech"] = new[]
            {
                "Vytvořit družinu", "Opustit družinu", "Pozvat přes Steam", "Připraven", "Začít", "Připojit se k hostiteli", "Svět: {0}", "Heslo (nepovinné)", "Zpráva…", "hostitel",
                "Zavolat přítele", "Žádné světy", "Družina", "Čekáme na hostitele"
            },
            ["Slovak"] = new[]
            {
                "Vytvoriť družinu", "Opustiť družinu", "Pozvať cez Steam", "Pripravený", "Začať", "Pripojiť sa k hostiteľovi", "Svet: {0}", "Heslo (nepovinné)", "Správa…", "hostiteľ",
                "Zavolať priateľa", "Žiadne svety", "Družina", "Čakáme na hostiteľa"
            },
            ["Hungarian"] = new[]
            {
                "Csapat létrehozása", "Csapat elhagyása", "Meghívás Steamen", "Kész", "Indítás", "Csatlakozás a házigazdához", "Világ: {0}", "Jelszó (nem kötelező)", "Üzenet…", "házigazda",
                "Barát hívása", "Nincs világ", "Csapat", "Várakozás a házigazdára"
            },
            ["Romanian"] = new[]
            {
                "Creează un grup", "Părăsește grupul", "Invită prin Steam", "Gata", "Începe", "Alătură-te gazdei", "Lume: {0}", "Parolă (opțional)", "Mesaj…", "gazdă",
                "Cheamă un prieten", "Nicio lume", "Grup", "Se așteaptă gazda"
            },
            ["Bulgarian"] = new[]
            {
                "Създай отряд", "Напусни отряда", "Покани през Steam", "Готов", "Начало", "Влез при домакина", "Свят: {0}", "Парола (по желание)", "Съобщение…", "домакин",
                "Повикай приятел", "Няма светове", "Отряд", "Чакаме домакина"
            },
            ["Macedonian"] = new[]
            {
                "Создај одред", "Напушти го одредот", "Покани преку Steam", "Подготвен", "Почни", "Влези кај домаќинот", "Свет: {0}", "Лозинка (по желба)", "Порака…", "домаќин",
                "Повикај пријател", "Нема светови", "Одред", "Го чекаме домаќинот"
            },
            ["Serbian"] = new[]
            {
                "Napravi odred", "Napusti odred", "Pozovi preko Steama", "Spreman", "Počni", "Uđi kod domaćina", "Svet: {0}", "Lozinka (nije obavezna)", "Poruka…", "domaćin",
                "Pozovi prijatelja", "Nema svetova", "Odred", "Čekamo domaćina"
            },
            ["Croatian"] = new[]
            {
                "Stvori odred", "Napusti odred", "Pozovi putem Steama", "Spreman", "Započni", "Uđi kod domaćina", "Svijet: {0}", "Lozinka (nije obavezna)", "Poruka…", "domaćin",
                "Pozovi prijatelja", "Nema svjetova", "Odred", "Čekamo domaćina"
            },
            ["Turkish"] = new[]
            {
                "Grup kur", "Gruptan ayrıl", "Steam ile davet et", "Hazır", "Başlat", "Ev sahibine katıl", "Dünya: {0}", "Şifre (isteğe bağlı)", "Mesaj…", "ev sahibi",
                "Arkadaş çağır", "Dünya yok", "Grup", "Ev sahibi bekleniyor"
            },
            ["Lithuanian"] = new[]
            {
                "Sukurti būrį", "Palikti būrį", "Pakviesti per Steam", "Pasiruošęs", "Pradėti", "Prisijungti prie šeimininko", "Pasaulis: {0}", "Slaptažodis (nebūtina)", "Žinutė…", "šeimininkas",
                "Pašaukti draugą", "Pasaulių nėra", "Būrys", "Laukiame šeimininko"
            },
            ["Latvian"] = new[]
            {
                "Izveidot vienību", "Pamest vienību", "Uzaicināt caur Steam", "Gatavs", "Sākt", "Pievienoties saimniekam", "Pasaule: {0}", "Parole (nav obligāta)", "Ziņa…", "saimnieks",
                "Pasaukt draugu", "Nav pasauļu", "Vienība", "Gaidām saimnieku"
            },
            ["Greek"] = new[]
            {
                "Δημιουργία ομάδας", "Αποχώρηση από την ομάδα", "Πρόσκληση μέσω Steam", "Έτοιμος", "Έναρξη", "Μπες στον οικοδεσπότη", "Κόσμος: {0}", "Κωδικός (προαιρετικός)", "Μήνυμα…", "οικοδεσπότης",
                "Κάλεσε έναν φίλο", "Κανένας κόσμος", "Ομάδα", "Αναμονή του οικοδεσπότη"
            },
            ["Georgian"] = new[]
            {
                "რაზმის შექმნა", "რაზმის დატოვება", "მოწვევა Steam-ით", "მზადაა", "დაწყება", "მასპინძელთან შესვლა", "სამყარო: {0}", "პაროლი (არასავალდებულო)", "შეტყობინება…", "მასპინძელი",
                "მეგობრის დაძახება", "სამყაროები არ არის", "რაზმი", "ველოდებით მასპინძელს"
            },
            ["Chinese"] = new[]
            {
                "创建小队", "离开小队", "通过 Steam 邀请", "准备", "开始", "加入主机", "世界：{0}", "密码（可选）", "消息…", "主机",
                "叫上好友", "没有世界", "小队", "等待主机"
            },
            ["Chinese_Trad"] = new[]
            {
                "建立小隊", "離開小隊", "透過 Steam 邀請", "準備", "開始", "加入主機", "世界：{0}", "密碼（可選）", "訊息…", "主機",
                "叫上好友", "沒有世界", "小隊", "等待主機"
            },
            ["Japanese"] = new[]
            {
                "パーティーを作成", "パーティーを抜ける", "Steamで招待", "準備完了", "開始", "ホストに参加", "ワールド：{0}", "パスワード（任意）", "メッセージ…", "ホスト",
                "フレンドを呼ぶ", "ワールドがありません", "パーティー", "ホストを待っています"
            },
            ["Korean"] = new[]
            {
                "파티 만들기", "파티 나가기", "Steam으로 초대", "준비", "시작", "호스트에게 참가", "월드: {0}", "비밀번호(선택)", "메시지…", "호스트",
                "친구 부르기", "월드 없음", "파티", "호스트를 기다리는 중"
            },
            ["Hindi"] = new[]
            {
                "दल बनाएँ", "दल छोड़ें", "Steam से बुलाएँ", "तैयार", "शुरू करें", "होस्ट से जुड़ें", "दुनिया: {0}", "पासवर्ड (वैकल्पिक)", "संदेश…", "होस्ट",
                "मित्र को बुलाएँ", "कोई दुनिया नहीं", "दल", "होस्ट की प्रतीक्षा"
            },
            ["Thai"] = new[]
            {
                "สร้างปาร์ตี้", "ออกจากปาร์ตี้", "เชิญผ่าน Steam", "พร้อม", "เริ่ม", "เข้าร่วมโฮสต์", "โลก: {0}", "รหัสผ่าน (ไม่บังคับ)", "ข้อความ…", "โฮสต์",
                "เรียกเพื่อน", "ไม่มีโลก", "ปาร์ตี้", "รอโฮสต์"
            }
        };

        // the invitation dialog, friend search, emotes, the ready check, chat and characters
        private static readonly Dictionary<string, string[]> table4 = new Dictionary<string, string[]>
        {
            ["English"] = new[]
            {
                "Invitation", "{0} calls you to their party", "{0} calls you to the game «{1}»", "{0} calls you to their game", "Accept", "Decline",
                "Find a friend…", "Emotes", "Waiting for: {0}", "Everyone is ready", "Not everyone is ready: {0}. Start without them? They can join later.",
                "Choose your character and press Ready", "You are the host", "You are in {0}'s party", "The host left: the party is over",
                "Write", "Chat: {0}", "You", "{0} is online", "{0} is now in Valheim", "Tell me when friends come online", "/f name text - write to a Steam friend, /r text - answer the last one",
                "Characters", "New character", "Busy: bound to the world «{0}» (AdminMenu)", "Send"
            },
            ["Russian"] = new[]
            {
                "Приглашение", "{0} зовёт вас в отряд", "{0} зовёт вас в игру «{1}»", "{0} зовёт вас в свою игру", "Принять", "Отклонить",
                "Найти друга…", "Эмоции", "Ждём: {0}", "Все готовы", "Не все готовы: {0}. Начать без них? Они смогут войти позже.",
                "Выберите персонажа и нажмите «Готов»", "Вы хост", "Вы в отряде у {0}", "Хост ушёл: отряд распущен", "Написать",
                "Чат: {0}", "Вы", "{0} в сети", "{0} теперь в Valheim", "Сообщать, когда друзья заходят", "/f имя текст — написать другу в Steam, /r текст — ответить последнему",
                "Персонажи", "Новый персонаж", "Занят: привязан к миру «{0}» (AdminMenu)", "Отправить"
            },
            ["Ukrainian"] = new[]
            {
                "Запрошення", "{0} кличе вас у загін", "{0} кличе вас у гру «{1}»", "{0} кличе вас у свою гру", "Прийняти", "Відхилити",
                "Знайти друга…", "Емоції", "Чекаємо: {0}", "Усі готові", "Не всі готові: {0}. Почати без них? Вони зможуть увійти пізніше.",
                "Виберіть персонажа й натисніть «Готовий»", "Ви хост", "Ви в загоні у {0}", "Хост пішов: загін розпущено", "Написати",
                "Чат: {0}", "Ви", "{0} у мережі", "{0} тепер у Valheim", "Повідомляти, коли друзі заходять", "/f ім'я текст — написати другові в Steam, /r текст — відповісти останньому",
                "Персонажі", "Новий персонаж", "Зайнятий: прив'язаний до світу «{0}» (AdminMenu)", "Надіслати"
            },
            ["German"] = new[]
            {
                "Einladung", "{0} ruft dich in den Trupp", "{0} ruft dich ins Spiel «{1}»", "{0} ruft dich in sein Spiel", "Annehmen", "Ablehnen",
                "Freund suchen…", "Emotes", "Warten auf: {0}", "Alle sind bereit", "Nicht alle sind bereit: {0}. Ohne sie starten? Sie können später beitreten.",
                "Wähle deinen Charakter und drücke Bereit", "Du bist der Host", "Du bist im Trupp von {0}", "Der Host ist gegangen: der Trupp ist aufgelöst", "Schreiben",
                "Chat: {0}", "Du", "{0} ist online", "{0} ist jetzt in Valheim", "Melden, wenn Freunde online kommen", "/f Name Text - einem Steam-Freund schreiben, /r Text - dem Letzten antworten",
                "Charaktere", "Neuer Charakter", "Belegt: an die Welt «{0}» gebunden (AdminMenu)", "Senden"
            },
            ["French"] = new[]
            {
                "Invitation", "{0} vous appelle dans son groupe", "{0} vous appelle dans la partie « {1} »", "{0} vous appelle dans sa partie", "Accepter", "Refuser",
                "Chercher un ami…", "Emotes", "En attente de : {0}", "Tout le monde est prêt", "Tout le monde n'est pas prêt : {0}. Lancer sans eux ? Ils pourront rejoindre plus tard.",
                "Choisissez votre personnage et appuyez sur Prêt", "Vous êtes l'hôte", "Vous êtes dans le groupe de {0}", "L'hôte est parti : le groupe est dissous", "Écrire",
                "Discussion : {0}", "Vous", "{0} est en ligne", "{0} est maintenant dans Valheim", "Prévenir quand des amis se connectent", "/f nom texte - écrire à un ami Steam, /r texte - répondre au dernier",
                "Personnages", "Nouveau personnage", "Occupé : lié au monde « {0} » (AdminMenu)", "Envoyer"
            },
            ["Italian"] = new[]
            {
                "Invito", "{0} ti chiama nel suo gruppo", "{0} ti chiama nella partita «{1}»", "{0} ti chiama nella sua partita", "Accetta", "Rifiuta",
                "Cerca un amico…", "Emote", "In attesa di: {0}", "Tutti sono pronti", "Non tutti sono pronti: {0}. Iniziare senza di loro? Potranno unirsi dopo.",
                "Scegli il personaggio e premi Pronto", "Sei l'host", "Sei nel gruppo di {0}", "L'host se n'è andato: il gruppo è sciolto", "Scrivi",
                "Chat: {0}", "Tu", "{0} è online", "{0} ora è in Valheim", "Avvisami quando gli amici entrano", "/f nome testo - scrivi a un amico Steam, /r testo - rispondi all'ultimo",
                "Personaggi", "Nuovo personaggio", "Occupato: legato al mondo «{0}» (AdminMenu)", "Invia"
            },
            ["Spanish"] = new[]
            {
                "Invitación", "{0} te llama a su grupo", "{0} te llama a la partida «{1}»", "{0} te llama a su partida", "Aceptar", "Rechazar",
                "Buscar un amigo…", "Gestos", "Esperando a: {0}", "Todos están listos", "No todos están listos: {0}. ¿Empezar sin ellos? Podrán unirse después.",
                "Elige tu personaje y pulsa Listo", "Eres el anfitrión", "Estás en el grupo de {0}", "El anfitrión se fue: el grupo se disolvió", "Escribir",
                "Chat: {0}", "Tú", "{0} está conectado", "{0} ahora está en Valheim", "Avisar cuando entren amigos", "/f nombre texto - escribir a un amigo de Steam, /r texto - responder al último",
                "Personajes", "Nuevo personaje", "Ocupado: vinculado al mundo «{0}» (AdminMenu)", "Enviar"
            },
            ["Portuguese_Brazilian"] = new[]
            {
                "Convite", "{0} está chamando você para o grupo", "{0} está chamando você para o jogo «{1}»", "{0} está chamando você para o jogo dele", "Aceitar", "Recusar",
                "Procurar amigo…", "Emotes", "Aguardando: {0}", "Todos prontos", "Nem todos estão prontos: {0}. Iniciar sem eles? Eles podem entrar depois.",
                "Escolha seu personagem e aperte Pronto", "Você é o anfitrião", "Você está no grupo de {0}", "O anfitrião saiu: o grupo acabou", "Escrever",
                "Chat: {0}", "Você", "{0} está online", "{0} agora está no Valheim", "Avisar quando amigos entrarem", "/f nome texto - escrever a um amigo da Steam, /r texto - responder ao último",
                "Personagens", "Novo personagem", "Ocupado: vinculado ao mundo «{0}» (AdminMenu)", "Enviar"
            },
            ["Portuguese_European"] = new[]
            {
                "Convite", "{0} chama-te para o grupo", "{0} chama-te para o jogo «{1}»", "{0} chama-te para o jogo dele", "Aceitar", "Recusar",
                "Procurar amigo…", "Emotes", "À espera de: {0}", "Todos prontos", "Nem todos estão prontos: {0}. Começar sem eles? Podem entrar mais tarde.",
                "Escolhe a personagem e carrega em Pronto", "És o anfitrião", "Estás no grupo de {0}", "O anfitrião saiu: o grupo terminou", "Escrever",
                "Chat: {0}", "Tu", "{0} está online", "{0} está agora no Valheim", "Avisar quando amigos entram", "/f nome texto - escrever a um amigo da Steam, /r texto - responder ao último",
                "Personagens", "Nova personagem", "Ocupada: ligada ao mundo «{0}» (AdminMenu)", "Enviar"
            },
            ["Swedish"] = new[]
            {
                "Inbjudan", "{0} kallar dig till sitt lag", "{0} kallar dig till spelet «{1}»", "{0} kallar dig till sitt spel", "Acceptera", "Avböj",
                "Sök vän…", "Gester", "Väntar på: {0}", "Alla är redo", "Alla är inte redo: {0}. Starta utan dem? De kan gå med senare.",
                "Välj din karaktär och tryck på Redo", "Du är värd", "Du är i {0}s lag", "Värden gick: laget är upplöst", "Skriv",
                "Chatt: {0}", "Du", "{0} är online", "{0} är nu i Valheim", "Säg till när vänner loggar in", "/f namn text - skriv till en Steam-vän, /r text - svara den senaste",
                "Karaktärer", "Ny karaktär", "Upptagen: bunden till världen «{0}» (AdminMenu)", "Skicka"
            },
            ["Danish"] = new[]
            {
                "Invitation", "{0} kalder dig til sit hold", "{0} kalder dig til spillet «{1}»", "{0} kalder dig til sit spil", "Acceptér", "Afvis",
                "Find en ven…", "Gestik", "Venter på: {0}", "Alle er klar", "Ikke alle er klar: {0}. Start uden dem? De kan deltage senere.",
                "Vælg din figur og tryk på Klar", "Du er vært", "Du er på {0}s hold", "Værten gik: holdet er opløst", "Skriv",
                "Chat: {0}", "Dig", "{0} er online", "{0} er nu i Valheim", "Sig til, når venner logger på", "/f navn tekst - skriv til en Steam-ven, /r tekst - svar den seneste",
                "Figurer", "Ny figur", "Optaget: bundet til verdenen «{0}» (AdminMenu)", "Send"
            },
            ["Norwegian"] = new[]
            {
                "Invitasjon", "{0} kaller deg til følget", "{0} kaller deg til spillet «{1}»", "{0} kaller deg til spillet sitt", "Godta", "Avslå",
                "Finn en venn…", "Gester", "Venter på: {0}", "Alle er klare", "Ikke alle er klare: {0}. Starte uten dem? De kan bli med senere.",
                "Velg karakteren din og trykk Klar", "Du er vert", "Du er i følget til {0}", "Verten gikk: følget er oppløst", "Skriv",
                "Chat: {0}", "Du", "{0} er pålogget", "{0} er nå i Valheim", "Si fra når venner logger på", "/f navn tekst - skriv til en Steam-venn, /r tekst - svar den siste",
                "Karakterer", "Ny karakter", "Opptatt: bundet til verdenen «{0}» (AdminMenu)", "Send"
            },
            ["Finnish"] = new[]
            {
                "Kutsu", "{0} kutsuu sinut ryhmäänsä", "{0} kutsuu sinut peliin «{1}»", "{0} kutsuu sinut peliinsä", "Hyväksy", "Hylkää",
                "Etsi kaveri…", "Eleet", "Odotetaan: {0}", "Kaikki ovat valmiita", "Kaikki eivät ole valmiita: {0}. Aloitetaanko ilman heitä? He voivat liittyä myöhemmin.",
                "Valitse hahmosi ja paina Valmis", "Olet isäntä", "Olet pelaajan {0} ryhmässä", "Isäntä lähti: ryhmä hajosi", "Kirjoita",
                "Keskustelu: {0}", "Sinä", "{0} on paikalla", "{0} on nyt Valheimissa", "Kerro, kun kaverit tulevat paikalle", "/f nimi teksti - kirjoita Steam-kaverille, /r teksti - vastaa viimeisimmälle",
                "Hahmot", "Uusi hahmo", "Varattu: sidottu maailmaan «{0}» (AdminMenu)", "Lähetä"
            },
            ["Icelandic"] = new[]
            {
                "Boð", "{0} kallar á þig í hópinn", "{0} kallar á þig í leikinn «{1}»", "{0} kallar á þig í leikinn sinn", "Samþykkja", "Hafna",
                "Finna vin…", "Tjáningar", "Beðið eftir: {0}", "Allir eru tilbúnir", "Ekki eru allir tilbúnir: {0}. Hefja án þeirra? Þeir geta komið seinna.",
                "Veldu persónu og ýttu á Tilbúinn", "Þú ert gestgjafinn", "Þú ert í hópi {0}", "Gestgjafinn fór: hópurinn er leystur upp", "Skrifa",
                "Spjall: {0}", "Þú", "{0} er tengdur", "{0} er nú í Valheim", "Láta vita þegar vinir tengjast", "/f nafn texti - skrifa Steam-vini, /r texti - svara þeim síðasta",
                "Persónur", "Ný persóna", "Upptekin: bundin heiminum «{0}» (AdminMenu)", "Senda"
            },
            ["Dutch"] = new[]
            {
                "Uitnodiging", "{0} roept je bij de groep", "{0} roept je bij het spel «{1}»", "{0} roept je bij zijn spel", "Accepteren", "Weigeren",
                "Vriend zoeken…", "Emotes", "Wachten op: {0}", "Iedereen is klaar", "Niet iedereen is klaar: {0}. Zonder hen starten? Ze kunnen later meedoen.",
                "Kies je personage en druk op Klaar", "Jij bent de host", "Je zit in de groep van {0}", "De host is weg: de groep is opgeheven", "Schrijven",
                "Chat: {0}", "Jij", "{0} is online", "{0} is nu in Valheim", "Melden als vrienden online komen", "/f naam tekst - schrijf een Steam-vriend, /r tekst - antwoord de laatste",
                "Personages", "Nieuw personage", "Bezet: gebonden aan de wereld «{0}» (AdminMenu)", "Verzenden"
            },
            ["Polish"] = new[]
            {
                "Zaproszenie", "{0} woła cię do drużyny", "{0} woła cię do gry «{1}»", "{0} woła cię do swojej gry", "Przyjmij", "Odrzuć",
                "Znajdź znajomego…", "Emotki", "Czekamy na: {0}", "Wszyscy gotowi", "Nie wszyscy są gotowi: {0}. Zacząć bez nich? Dołączą później.",
                "Wybierz postać i naciśnij Gotowy", "Jesteś hostem", "Jesteś w drużynie gracza {0}", "Host wyszedł: drużyna rozwiązana", "Napisz",
                "Czat: {0}", "Ty", "{0} jest dostępny", "{0} jest teraz w Valheim", "Powiadamiaj, gdy znajomi wchodzą", "/f imię tekst - napisz do znajomego ze Steam, /r tekst - odpowiedz ostatniemu",
                "Postacie", "Nowa postać", "Zajęta: przypisana do świata «{0}» (AdminMenu)", "Wyślij"
            },
            ["Czech"] = new[]
            {
                "Pozvánka", "{0} vás volá do družiny", "{0} vás volá do hry «{1}»", "{0} vás volá do své hry", "Přijmout", "Odmítnout",
                "Najít přítele…", "Emoce", "Čekáme na: {0}", "Všichni jsou připraveni", "Nejsou připraveni všichni: {0}. Začít bez nich? Mohou se připojit později.",
                "Vyberte postavu a stiskněte Připraven", "Jste hostitel", "Jste v družině hráče {0}", "Hostitel odešel: družina se rozpadla", "Napsat",
                "Chat: {0}", "Vy", "{0} je online", "{0} je teď ve Valheimu", "Upozornit, když se přátelé přihlásí", "/f jméno text - napsat příteli na Steamu, /r text - odpovědět poslednímu",
                "Postavy", "Nová postava", "Obsazená: vázaná na svět «{0}» (AdminMenu)", "Odeslat"
            },
            ["Slovak"] = new[]
            {
                "Pozvánka", "{0} vás volá do družiny", "{0} vás volá do hry «{1}»", "{0} vás volá do svojej hry", "Prijať", "Odmietnuť",
                "Nájsť priateľa…", "Emócie", "Čakáme na: {0}", "Všetci sú pripravení", "Nie všetci sú pripravení: {0}. Začať bez nich? Môžu sa pripojiť neskôr.",
                "Vyberte postavu a stlačte Pripravený", "Ste hostiteľ", "Ste v družine hráča {0}", "Hostiteľ odišiel: družina sa rozpadla", "Napísať",
                "Chat: {0}", "Vy", "{0} je online", "{0} je teraz vo Valheime", "Upozorniť, keď sa priatelia prihlásia", "/f meno text - napísať priateľovi na Steame, /r text - odpovedať poslednému",
                "Postavy", "Nová postava", "Obsadená: viazaná na svet «{0}» (AdminMenu)", "Odoslať"
            },
            ["Hungarian"] = new[]
            {
                "Meghívó", "{0} hív a csapatába", "{0} hív a(z) «{1}» játékba", "{0} hív a játékába", "Elfogadás", "Elutasítás",
                "Barát keresése…", "Érzelmek", "Várakozás: {0}", "Mindenki kész", "Nem mindenki kész: {0}. Indítás nélkülük? Később csatlakozhatnak.",
                "Válaszd ki a karaktered, és nyomd meg a Kész gombot", "Te vagy a házigazda", "{0} csapatában vagy", "A házigazda kilépett: a csapat feloszlott", "Írás",
                "Csevegés: {0}", "Te", "{0} online", "{0} most a Valheimben van", "Szóljon, ha barátok jönnek", "/f név szöveg - írás Steam-barátnak, /r szöveg - válasz az utolsónak",
                "Karakterek", "Új karakter", "Foglalt: a(z) «{0}» világhoz kötve (AdminMenu)", "Küldés"
            },
            ["Romanian"] = new[]
            {
                "Invitație", "{0} te cheamă în grup", "{0} te cheamă în jocul «{1}»", "{0} te cheamă în jocul lui", "Acceptă", "Refuză",
                "Caută un prieten…", "Emoții", "Așteptăm: {0}", "Toți sunt gata", "Nu toți sunt gata: {0}. Începi fără ei? Se pot alătura mai târziu.",
                "Alege-ți personajul și apasă Gata", "Ești gazda", "Ești în grupul lui {0}", "Gazda a plecat: grupul s-a destrămat", "Scrie",
                "Chat: {0}", "Tu", "{0} este online", "{0} este acum în Valheim", "Anunță-mă când intră prietenii", "/f nume text - scrie unui prieten Steam, /r text - răspunde ultimului",
                "Personaje", "Personaj nou", "Ocupat: legat de lumea «{0}» (AdminMenu)", "Trimite"
            },
            ["Bulgarian"] = new[]
            {
                "Покана", "{0} ви вика в отряда", "{0} ви вика в играта «{1}»", "{0} ви вика в своята игра", "Приеми", "Откажи",
                "Намери приятел…", "Емоции", "Чакаме: {0}", "Всички са готови", "Не всички са готови: {0}. Да започнем ли без тях? Ще могат да влязат по-късно.",
                "Изберете героя си и натиснете „Готов“", "Вие сте домакин", "Вие сте в отряда на {0}", "Домакинът си тръгна: отрядът е разпуснат", "Пиши",
                "Чат: {0}", "Вие", "{0} е на линия", "{0} вече е във Valheim", "Съобщавай, когато приятели влизат", "/f име текст — пиши на приятел в Steam, /r текст — отговори на последния",
                "Герои", "Нов герой", "Зает: обвързан със света «{0}» (AdminMenu)", "Изпрати"
            },
            ["Macedonian"] = new[]
            {
                "Покана", "{0} ве повикува во одредот", "{0} ве повикува во играта «{1}»", "{0} ве повикува во својата игра", "Прифати", "Одбиј",
                "Најди пријател…", "Емоции", "Чекаме: {0}", "Сите се подготвени", "Не се сите подготвени: {0}. Да почнеме без нив? Ќе можат да влезат подоцна.",
                "Изберете лик и притиснете „Подготвен“", "Вие сте домаќин", "Вие сте во одредот на {0}", "Домаќинот замина: одредот е распуштен", "Пиши",
                "Разговор: {0}", "Вие", "{0} е на линија", "{0} сега е во Valheim", "Извести ме кога пријателите влегуваат", "/f име текст — пиши му на пријател на Steam, /r текст — одговори на последниот",
                "Ликови", "Нов лик", "Зафатен: врзан за светот «{0}» (AdminMenu)", "Испрати"
            },
            ["Serbian"] = new[]
            {
                "Pozivnica", "{0} vas zove u odred", "{0} vas zove u igru «{1}»", "{0} vas zove u svoju igru", "Prihvati", "Odbij",
                "Pronađi prijatelja…", "Emocije", "Čekamo: {0}", "Svi su spremni", "Nisu svi spremni: {0}. Početi bez njih? Mogu ući kasnije.",
                "Izaberite lik i pritisnite Spreman", "Vi ste domaćin", "Vi ste u odredu igrača {0}", "Domaćin je otišao: odred je raspušten", "Piši",
                "Ćaskanje: {0}", "Vi", "{0} je na mreži", "{0} je sada u Valheimu", "Javi kad prijatelji uđu", "/f ime tekst - piši prijatelju na Steamu, /r tekst - odgovori poslednjem",
                "Likovi", "Novi lik", "Zauzet: vezan za svet «{0}» (AdminMenu)", "Pošalji"
            },
            ["Croatian"] = new[]
            {
                "Pozivnica", "{0} vas zove u odred", "{0} vas zove u igru «{1}»", "{0} vas zove u svoju igru", "Prihvati", "Odbij",
                "Pronađi prijatelja…", "Emocije", "Čekamo: {0}", "Svi su spremni", "Nisu svi spremni: {0}. Započeti bez njih? Mogu ući kasnije.",
                "Odaberite lik i pritisnite Spreman", "Vi ste domaćin", "Vi ste u odredu igrača {0}", "Domaćin je otišao: odred je raspušten", "Piši",
                "Razgovor: {0}", "Vi", "{0} je na mreži", "{0} je sada u Valheimu", "Javi kad prijatelji uđu", "/f ime tekst - piši prijatelju na Steamu, /r tekst - odgovori zadnjem",
                "Likovi", "Novi lik", "Zauzet: vezan uz svijet «{0}» (AdminMenu)", "Pošalji"
            },
            ["Turkish"] = new[]
            {
                "Davet", "{0} seni grubuna çağırıyor", "{0} seni «{1}» oyununa çağırıyor", "{0} seni oyununa çağırıyor", "Kabul et", "Reddet",
                "Arkadaş bul…", "İfadeler", "Bekleniyor: {0}", "Herkes hazır", "Herkes hazır değil: {0}. Onlarsız başlansın mı? Daha sonra katılabilirler.",
                "Karakterini seç ve Hazır'a bas", "Ev sahibi sizsiniz", "{0} adlı oyuncunun grubundasınız", "Ev sahibi ayrıldı: grup dağıldı", "Yaz",
                "Sohbet: {0}", "Sen", "{0} çevrimiçi", "{0} artık Valheim'da", "Arkadaşlar gelince haber ver", "/f isim metin - Steam arkadaşına yaz, /r metin - sonuncuya cevap ver",
                "Karakterler", "Yeni karakter", "Meşgul: «{0}» dünyasına bağlı (AdminMenu)", "Gönder"
            },
            ["Lithuanian"] = new[]
            {
                "Kvietimas", "{0} kviečia jus į būrį", "{0} kviečia jus į žaidimą «{1}»", "{0} kviečia jus į savo žaidimą", "Priimti", "Atmesti",
                "Rasti draugą…", "Emocijos", "Laukiame: {0}", "Visi pasiruošę", "Ne visi pasiruošę: {0}. Pradėti be jų? Jie galės prisijungti vėliau.",
                "Pasirinkite veikėją ir paspauskite Pasiruošęs", "Jūs esate šeimininkas", "Jūs esate {0} būryje", "Šeimininkas išėjo: būrys išformuotas", "Rašyti",
                "Pokalbis: {0}", "Jūs", "{0} prisijungė", "{0} dabar žaidžia Valheim", "Pranešti, kai draugai prisijungia", "/f vardas tekstas - parašyti Steam draugui, /r tekstas - atsakyti paskutiniam",
                "Veikėjai", "Naujas veikėjas", "Užimtas: susietas su pasauliu «{0}» (AdminMenu)", "Siųsti"
            },
            ["Latvian"] = new[]
            {
                "Ielūgums", "{0} aicina jūs vienībā", "{0} aicina jūs spēlē «{1}»", "{0} aicina jūs savā spēlē", "Pieņemt", "Noraidīt",
                "Atrast draugu…", "Emocijas", "Gaidām: {0}", "Visi ir gatavi", "Ne visi ir gatavi: {0}. Sākt bez viņiem? Viņi varēs pievienoties vēlāk.",
                "Izvēlieties tēlu un nospiediet Gatavs", "Jūs esat saimnieks", "Jūs esat {0} vienībā", "Saimnieks aizgāja: vienība izformēta", "Rakstīt",
                "Tērzēšana: {0}", "Jūs", "{0} ir tiešsaistē", "{0} tagad ir Valheim", "Ziņot, kad draugi pienāk", "/f vārds teksts - rakstīt Steam draugam, /r teksts - atbildēt pēdējam",
                "Tēli", "Jauns tēls", "Aizņemts: piesaistīts pasaulei «{0}» (AdminMenu)", "Sūtīt"
            },
            ["Greek"] = new[]
            {
                "Πρόσκληση", "Ο/Η {0} σας καλεί στην ομάδα", "Ο/Η {0} σας καλεί στο παιχνίδι «{1}»", "Ο/Η {0} σας καλεί στο παιχνίδι του", "Αποδοχή", "Απόρριψη",
                "Βρείτε φίλο…", "Συναισθήματα", "Αναμονή για: {0}", "Όλοι είναι έτοιμοι", "Δεν είναι όλοι έτοιμοι: {0}. Έναρξη χωρίς αυτούς; Μπορούν να μπουν αργότερα.",
                "Διαλέξτε χαρακτήρα και πατήστε Έτοιμος", "Είστε ο οικοδεσπότης", "Είστε στην ομάδα του/της {0}", "Ο οικοδεσπότης έφυγε: η ομάδα διαλύθηκε", "Γράψε",
                "Συνομιλία: {0}", "Εσύ", "Ο/Η {0} είναι σε σύνδεση", "Ο/Η {0} είναι τώρα στο Valheim", "Ειδοποίηση όταν μπαίνουν φίλοι", "/f όνομα κείμενο - γράψε σε φίλο Steam, /r κείμενο - απάντησε στον τελευταίο",
                "Χαρακτήρες", "Νέος χαρακτήρας", "Δεσμευμένος: δεμένος στον κόσμο «{0}» (AdminMenu)", "Αποστολή"
            },
            ["Georgian"] = new[]
            {
                "მოწვევა", "{0} რაზმში გიწვევთ", "{0} თამაშში «{1}» გიწვევთ", "{0} თავის თამაშში გიწვევთ", "მიღება", "უარყოფა",
                "მეგობრის პოვნა…", "ემოციები", "ველოდებით: {0}", "ყველა მზადაა", "ყველა არ არის მზად: {0}. დავიწყოთ მათ გარეშე? მოგვიანებით შემოვლენ.",
                "აირჩიეთ პერსონაჟი და დააჭირეთ «მზადაა»", "თქვენ ხართ მასპინძელი", "თქვენ ხართ {0}-ის რაზმში", "მასპინძელი წავიდა: რაზმი დაიშალა", "მიწერა",
                "ჩატი: {0}", "თქვენ", "{0} ხაზზეა", "{0} ახლა Valheim-შია", "შემატყობინე, როცა მეგობრები შემოდიან", "/f სახელი ტექსტი — მიწერე Steam-მეგობარს, /r ტექსტი — უპასუხე ბოლოს",
                "პერსონაჟები", "ახალი პერსონაჟი", "დაკავებულია: მიბმულია სამყაროზე «{0}» (AdminMenu)", "გაგზავნა"
            },
            ["Chinese"] = new[]
            {
                "邀请", "{0} 邀请你加入小队", "{0} 邀请你加入游戏「{1}」", "{0} 邀请你加入他的游戏", "接受", "拒绝",
                "查找好友…", "表情", "等待：{0}", "所有人已准备", "并非所有人都已准备：{0}。不等他们直接开始？他们稍后可以加入。",
                "选择你的角色并按“准备”", "你是主机", "你在 {0} 的小队中", "主机已离开：小队已解散", "发消息",
                "聊天：{0}", "你", "{0} 已上线", "{0} 正在玩 Valheim", "好友上线时提醒我", "/f 名字 内容 — 给 Steam 好友发消息，/r 内容 — 回复最后一位",
                "角色", "新角色", "已占用：绑定到世界「{0}」(AdminMenu)", "发送"
            },
            ["Chinese_Trad"] = new[]
            {
                "邀請", "{0} 邀請你加入小隊", "{0} 邀請你加入遊戲「{1}」", "{0} 邀請你加入他的遊戲", "接受", "拒絕",
                "搜尋好友…", "表情", "等待：{0}", "所有人已準備", "並非所有人都已準備：{0}。不等他們直接開始？他們稍後可以加入。",
                "選擇你的角色並按「準備」", "你是主機", "你在 {0} 的小隊中", "主機已離開：小隊已解散", "發訊息",
                "聊天：{0}", "你", "{0} 已上線", "{0} 正在玩 Valheim", "好友上線時提醒我", "/f 名字 內容 — 傳訊息給 Steam 好友，/r 內容 — 回覆最後一位",
                "角色", "新角色", "已占用：綁定到世界「{0}」(AdminMenu)", "傳送"
            },
            ["Japanese"] = new[]
            {
                "招待", "{0}がパーティーに誘っています", "{0}がゲーム「{1}」に誘っています", "{0}が自分のゲームに誘っています", "承諾", "辞退",
                "フレンドを探す…", "エモート", "待機中：{0}", "全員準備完了", "全員の準備ができていません：{0}。待たずに開始しますか？後から参加できます。",
                "キャラクターを選んで「準備完了」を押してください", "あなたがホストです", "{0}のパーティーにいます", "ホストが抜けたため、パーティーは解散しました", "メッセージ",
                "チャット：{0}", "あなた", "{0}がオンラインになりました", "{0}がValheimを始めました", "フレンドが来たら知らせる", "/f 名前 本文 — Steamフレンドに送信、/r 本文 — 最後の相手に返信",
                "キャラクター", "新しいキャラクター", "使用中：ワールド「{0}」に紐付け (AdminMenu)", "送信"
            },
            ["Korean"] = new[]
            {
                "초대", "{0}님이 파티에 초대했습니다", "{0}님이 게임 「{1}」에 초대했습니다", "{0}님이 자신의 게임에 초대했습니다", "수락", "거절",
                "친구 찾기…", "감정 표현", "기다리는 중: {0}", "모두 준비됨", "모두 준비되지 않았습니다: {0}. 기다리지 않고 시작할까요? 나중에 참가할 수 있습니다.",
                "캐릭터를 고르고 준비를 누르세요", "당신이 호스트입니다", "{0}님의 파티에 있습니다", "호스트가 나가서 파티가 해산되었습니다", "메시지",
                "채팅: {0}", "나", "{0}님이 접속했습니다", "{0}님이 Valheim을 시작했습니다", "친구가 접속하면 알림", "/f 이름 내용 — Steam 친구에게 보내기, /r 내용 — 마지막 상대에게 답장",
                "캐릭터", "새 캐릭터", "사용 중: 월드 「{0}」에 묶임 (AdminMenu)", "보내기"
            },
            ["Hindi"] = new[]
            {
                "निमंत्रण", "{0} आपको दल में बुला रहे हैं", "{0} आपको खेल «{1}» में बुला रहे हैं", "{0} आपको अपने खेल में बुला रहे हैं", "स्वीकार करें", "अस्वीकार करें",
                "मित्र खोजें…", "भाव", "प्रतीक्षा: {0}", "सभी तैयार हैं", "सभी तैयार नहीं हैं: {0}। उनके बिना शुरू करें? वे बाद में जुड़ सकते हैं।",
                "अपना पात्र चुनें और तैयार दबाएँ", "आप होस्ट हैं", "आप {0} के दल में हैं", "होस्ट चला गया: दल भंग हो गया", "लिखें",
                "बातचीत: {0}", "आप", "{0} ऑनलाइन है", "{0} अब Valheim में है", "मित्रों के आने पर बताएँ", "/f नाम संदेश — Steam मित्र को लिखें, /r संदेश — अंतिम को उत्तर दें",
                "पात्र", "नया पात्र", "व्यस्त: दुनिया «{0}» से बंधा (AdminMenu)", "भेजें"
            },
            ["Thai"] = new[]
            {
                "คำเชิญ", "{0} ชวนคุณเข้าปาร์ตี้", "{0} ชวนคุณเข้าเกม «{1}»", "{0} ชวนคุณเข้าเกมของเขา", "ยอมรับ", "ปฏิเสธ",
                "ค้นหาเพื่อน…", "อีโมต", "รอ: {0}", "ทุกคนพร้อมแล้ว", "ยังไม่พร้อมทุกคน: {0} เริ่มโดยไม่รอเลยไหม? พวกเขาเข้าร่วมทีหลังได้",
                "เลือกตัวละครแล้วกดพร้อม", "คุณเป็นโฮสต์", "คุณอยู่ในปาร์ตี้ของ {0}", "โฮสต์ออกไปแล้ว: ปาร์ตี้ถูกยุบ", "เขียน",
                "แชท: {0}", "คุณ", "{0} ออนไลน์แล้ว", "{0} อยู่ใน Valheim แล้ว", "แจ้งเมื่อเพื่อนเข้ามา", "/f ชื่อ ข้อความ — ส่งถึงเพื่อน Steam, /r ข้อความ — ตอบคนล่าสุด",
                "ตัวละคร", "ตัวละครใหม่", "ไม่ว่าง: ผูกกับโลก «{0}» (AdminMenu)", "ส่ง"
            }
        };

        // the world start and the party in the world
        private static readonly Dictionary<string, string[]> table5 = new Dictionary<string, string[]>
        {
            ["English"] = new[]
            {
                "Starting the world «{0}»", "Starting a world", "loading", "generating the world {0}%", "opening to friends",
                "Wait", "Waiting…", "{0}: the world is ready. Join now?", "{0}: the world is ready, joining", "{0}: the world start was cancelled",
                "The host is starting the world: {0}", "The host cancelled the world start", "Remove the character",
                "Your character in the party now: choose another one to remove it", "The game is starting: not now", "Party in the world",
                "SteamFriends", "Party bar on the screen", "Health", "Stamina", "Eitr", "Steam nickname (off: character name)", "Direction arrow", "Distance",
                "Party on the map", "Character portrait (off: Steam avatar)",
                "In the world the party's members see each other on the map and in the party bar at the left of the screen: health, stamina, eitr, distance and the direction. The host decides; what the bar shows: Settings, Gameplay, SteamFriends.",
                "Party", "in the world", "no signal"
            },
            ["Russian"] = new[]
            {
                "Запускает мир «{0}»", "Запускает мир", "загрузка", "создание мира {0}%", "открывает для друзей",
                "Ждать", "Ждём…", "{0}: мир готов. Войти сейчас?", "{0}: мир готов, входим", "{0}: запуск мира отменён",
                "Хост запускает мир: {0}", "Хост отменил запуск мира", "Удалить персонажа",
                "Сейчас этот персонаж в отряде: выберите другого, чтобы удалить", "Игра запускается: не сейчас", "Отряд в мире",
                "SteamFriends", "Полоса отряда на экране", "Здоровье", "Выносливость", "Эйтр", "Ник Steam (выкл.: имя персонажа)", "Стрелка направления", "Расстояние",
                "Отряд на карте", "Портрет персонажа (выкл.: аватар Steam)",
                "В мире участники отряда видят друг друга на карте и в полосе отряда слева: здоровье, выносливость, эйтр, расстояние и направление. Решает хост; что показывать в полосе: «Настройки → Геймплей → SteamFriends».",
                "Отряд", "в мире", "нет связи"
            }
        };

        /// <summary>
        /// Static field initializers run in the order they are written, so the five tables above
        /// already exist when these lines index them. Declared above the tables, table["English"]
        /// would meet a null field and the type would fail to initialize. Starting every current
        /// row at English lets Get answer before the game has set up any language. Each field holds
        /// a reference to the row array itself, not a copy, and Use changes only which array the
        /// field points to.
        /// </summary>
        private static string[] current = table["English"];
        /// <summary>
        /// Current row for the second band. Get checks positions against this row's own length, so
        /// a language row shorter than the English one is accepted, and its missing tail is read
        /// from English.
        /// </summary>
        private static string[] current2 = table2["English"];
        /// <summary>
        /// Current row for the third band. Use picks every band on its own, so a language can exist
        /// in one table and be absent from another; each band then falls back to English without
        /// affecting the other four.
        /// </summary>
        private static string[] current3 = table3["English"];
        /// <summary>
        /// Current row for the fourth band, keys 44 to 69, which runs from "Invitation" at position
        /// 0 to "Send" at position 25 in English, twenty-six entries in all.
        /// </summary>
        private static string[] current4 = table4["English"];
        /// <summary>
        /// Current row for the fifth band, keys 70 and up. Table5 has only English and Russian
        /// rows, so for any other language Use leaves this field on English while the other four
        /// bands switch. A German setup, for instance, shows German invitation texts beside English
        /// world-start texts.
        /// </summary>
        private static string[] current5 = table5["English"];

        // Incremented on every game language change
        internal static int Revision;

        // The keys run through the five tables in order, each one following the last
        internal static string Get(S key)
        {
            // The key's integer value decides the band. The checks run from the highest start, 70,
            // down to 23, so each key lands in the first band whose start it reaches, and anything
            // under 23 falls through to the first table. Each band start is the previous start
            // plus the previous table's English length: 23, then 23 + 7 = 30, 30 + 14 = 44, 44 +
            // 26 = 70. Example: key 50 fails the 70 test, passes the 44 test and becomes position
            // 6 of the fourth band, "Find a friend…" in English.
            int i = (int)key;
            // Keys 70 and above belong to table5. Its English row has thirty entries, so keys 70
            // to 99 map to positions 0 to 29. Key 75 gives position 5, "Wait", and key 99 gives
            // position 29, "no signal".
            if (i >= 70)
            {
                // Shift into the band: the position is the key minus the band's start, so the
                // band's first key reads the row's first entry.
                i -= 70;
                // A current row shorter than the position yields null here instead of an
                // IndexOutOfRangeException. The two rows this band can point at, English and
                // Russian, both hold thirty entries; the check covers a row that is shorter than
                // the English one.
                string text = i < current5.Length ? current5[i] : null;
                // A null from the length check and an empty string in the row both fall back to
                // the English entry at the same position. This band has no upper branch capping
                // it, and the English row is indexed without a check, so keys here must stay below
                // 70 plus the English length. Key 100 would give position 30 and throw
                // IndexOutOfRangeException.
                return string.IsNullOrEmpty(text) ? table5["English"][i] : text;
            }
            // Keys 44 to 69 belong to table4. Key 58 gives position 14, "The host left: the party
            // is over", and key 69 gives position 25, "Send".
            if (i >= 44)
            {
                // Subtracting 44 turns key 44 into position 0, "Invitation" in English, and key 48
                // into position 4, "Accept".
                i -= 44;
                // Same length guard as the other bands: a language row of fewer than twenty-six
                // entries reads null past its end instead of throwing, and the next line supplies
                // English.
                string text = i < current4.Length ? current4[i] : null;
                // English fallback for null or empty. The 70 branch above takes every key from 70
                // on, so positions here never pass 25, and this English lookup stays inside the
                // twenty-six-entry row without needing its own check.
                return string.IsNullOrEmpty(text) ? table4["English"][i] : text;
            }
            // Keys 30 to 43 belong to table3. Key 43 is the last of them, position 13, "Waiting
            // for the host" in English.
            if (i >= 30)
            {
                // After subtracting 30, key 30 reads "Create a party" and key 33 reads "Ready".
                i -= 30;
                // A language row that ends before this position gives null, which the next line
                // replaces with English. With the English row current, the guard passes for every
                // position from 0 to 13.
                string text = i < current3.Length ? current3[i] : null;
                // The 44 branch above caps positions here at 13, inside the fourteen English
                // entries, so this fallback cannot run past the end of the English row.
                return string.IsNullOrEmpty(text) ? table3["English"][i] : text;
            }
            // Keys 23 to 29 belong to table2, seven entries. Key 23 reads "Playing: {0}" and key
            // 29 reads "Show friends my world and server".
            if (i >= 23)
            {
                // Subtract the band's start of 23. It equals the English length of the first
                // table, so the first and second bands meet with no gap and no overlap.
                i -= 23;
                // Guarded read: positions 0 to 6 are checked against the current row, so a short
                // translation reads null rather than throwing.
                string text = i < current2.Length ? current2[i] : null;
                // The 30 branch above caps positions at 6, inside the seven English entries, so
                // the English fallback stays in range. An empty translation also counts as missing
                // and shows English.
                return string.IsNullOrEmpty(text) ? table2["English"][i] : text;
            }
            {
                // Keys 0 to 22 read the first table with no shift. The bare block only gives its
                // own text variable a scope, since the same name is used in each branch above. Key
                // 0 gives "Players", and key 22 gives the message about a host who is not a Steam
                // friend.
                string text = i < current.Length ? current[i] : null;
                // With the 23 branch taking every key from 23 on, the position here is at most 22,
                // the last of the twenty-three English entries, so the English fallback stays in
                // range. A null or empty translated entry shows English.
                return string.IsNullOrEmpty(text) ? table["English"][i] : text;
            }
        }

        // Re-read the texts after a language switch
        private static void Postfix(Localization __instance, string language)
        {
            // Harmony calls this after Localization.SetupLanguage returns. It injects the patched
            // object as __instance and binds language to the original method's parameter of the
            // same name, so renaming either parameter breaks that binding. Running after the
            // original means the word that Use adds goes into the table the game has just set up
            // for that language.
            Use(__instance, language);
        }

        // Pick the language rows (English fallback) and add the menu button text to
        // the game table, so it is translated like any other game text from now on
        internal static void Use(Localization localization, string language)
        {
            // Bumped on every call, even when the language is unchanged or unknown and no text
            // actually changes. A stored copy of Revision that differs from the current value
            // therefore means Use has run since it was taken.
            Revision++;
            // The null check comes first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key; a null or unmatched name falls back to
            // English. The dictionary uses the default string comparer, so matching is exact and
            // case-sensitive: "German" selects the German row, while "german" gets English.
            current = language != null && table.TryGetValue(language, out string[] ts) ? ts : table["English"];
            // Each band is chosen separately with the same rule, so one table lacking a language
            // does not pull the other bands back to English.
            current2 = language != null && table2.TryGetValue(language, out string[] ts2) ? ts2 : table2["English"];
            // The out variables ts, ts2 and the rest need distinct names: an out variable declared
            // inside an expression statement is scoped to the enclosing block, so declaring ts a
            // second time in this method would not compile.
            current3 = language != null && table3.TryGetValue(language, out string[] ts3) ? ts3 : table3["English"];
            // Fourth band, with the invitation, ready-check, chat and character texts, chosen by
            // the same rule as the others.
            current4 = language != null && table4.TryGetValue(language, out string[] ts4) ? ts4 : table4["English"];
            // Table5 holds only English and Russian rows, so this is the line that keeps the
            // world-start and in-world party texts in English for every other language.
            current5 = language != null && table5.TryGetValue(language, out string[] ts5) ? ts5 : table5["English"];
            // This runs after all five rows are set, so Get returns the menu text in the new
            // language, not the previous one. The game's AddWord method is looked up by name
            // through reflection and given the token without its leading '$', that is
            // "steamfriends_menu". Relabel later passes the full "$steamfriends_menu" to Localize.
            // The value returned by Invoke is ignored.
            AccessTools.Method(typeof(Localization), "AddWord", null, null)
                .Invoke(localization, new object[] { MenuKey.Substring(1), Get(S.MenuButton) });
        }

        // Register the text under the menu token in the game's text registry, so it
        // follows language changes, then fill in its current translation
        internal static void Relabel(TMP_Text text)
        {
            // Nothing happens for a missing label or before the game's Localization singleton
            // exists. Returning early keeps Traverse and Localize from being handed a null object,
            // and the label keeps whatever text it already had.
            if (text == null || Localization.instance == null)
            {
                // The label stays unregistered and untouched, so it takes another call after the
                // singleton exists to tie it to the menu token.
                return;
            }
            // textMeshStrings is a private field of the game's Localization, read by name with
            // Harmony's Traverse. This code uses it as a map from a label to its token. The
            // dictionary read back is the field's own object, not a copy, so writing to it changes
            // the game's registry directly.
            Dictionary<TMP_Text, string> registry = Traverse.Create(Localization.instance)
                .Field("textMeshStrings").GetValue<Dictionary<TMP_Text, string>>();
            // A null read, such as when the field cannot be reached under that name, skips
            // registration. The label still gets its text on the last line, but only for the
            // language current at that moment.
            if (registry != null)
            {
                // The indexer adds the label or replaces its entry, so calling Relabel again for
                // the same label does not throw, as Add would. The stored value is the full token
                // with its '$', unlike the bare word name that Use hands to AddWord.
                registry[text] = MenuKey;
            }
            // Registration alone leaves the shown text as it is, so the label is filled in now.
            // Localize resolves the token through the word that Use added, so the result is in the
            // current language once Use has run for it.
            text.text = Localization.instance.Localize(MenuKey);
        }
    }
}
