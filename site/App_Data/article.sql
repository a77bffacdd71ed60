-- The blog's database: the tables and columns the code names, and the rows its pages need.
-- Made by start.sh (and by the tests) with: sqlite3 App_Data/article.db < App_Data/article.sql
create table article (id integer primary key autoincrement, title text not null, content text, addtime datetime default (datetime('now','localtime')), classid int default 1, username text, weather text default '', smile text default '', comment int default 0, hit int default 0, ubb int default 1);
create table class (id integer primary key autoincrement, classname text not null, counts int default 0);
create table comment (id integer primary key autoincrement, aid int, username text not null, email text default '', url text default '', content text, addtime datetime default (datetime('now','localtime')));
create table links (id integer primary key autoincrement, sitename text not null, url text, title text default '', file text default '', sub int default 1);
create table users (id integer primary key autoincrement, username text not null, password text not null, chek int default 0);
create table counts (articles int, users int, comments int);
create table style (tempid int, pagesize int, viewline int, lcolor1 text, lcolor2 text);
create table temp (id integer primary key autoincrement, tempname text, uit int default 1, template text, list_comment text);
create table vister (id integer primary key autoincrement, ip text, rurl text, browser text, system text, isonline int default 1, starttime datetime default (datetime('now','localtime')), endtime datetime);

insert into class (classname, counts) values ('Notes', 3);
insert into links (sitename, url, title) values ('Mono', 'https://www.mono-project.com/', 'Mono project');
-- password: admin (function.md5 of it)
insert into users (username, password, chek) values ('admin', '21232F297A57A5A743894A0E4A801FC3', 1);
insert into counts values (3, 1, 2);
insert into style values (1, 2, 3, '#f4f4f4', '#ffffff');

insert into article (title, content, addtime, username, ubb) values ('Hello world', 'The first post, in [b]UBB[/b].
Line two [face=1]
Line three
Line four, cut from the list', '2026-11-20 10:00:00', 'admin', 1);
insert into article (title, content, addtime, username, ubb) values ('Second post', 'Plain <i>HTML</i> content.', '2026-12-01 09:30:00', 'admin', 0);
insert into article (title, content, username, ubb) values ('Third post', 'Written today, see [url=https://www.mono-project.com/]Mono[/url].', 'admin', 1);
insert into comment (aid, username, email, content) values (1, 'visitor', 'visitor@example.com', 'Nice first post');
insert into comment (aid, username, content) values (3, 'reader', 'Welcome [b]back[/b]');
update article set comment = (select count(*) from comment where aid = article.id);

insert into temp (tempname, uit, template, list_comment) values ('default', 1, '<div id="top"><h1><a href="index.aspx">Blog</a></h1>
<form action="index.aspx" method="get"><input name="keyword" /> <select name="select"><option value="">title and content</option><option value="title">title</option><option value="content">content</option></select> <input type="submit" value="Search" /> <temp:style/> <a href="login.aspx">Login</a></form></div>
<div id="side"><temp:calendar/>
<h3>Classes</h3>
<temp:loop data=class count=10 id=id title=classname><a href="index.aspx?class=<temp:id/>"><temp:title/></a> (<temp:count/>)<br />
</temp:loop>
<h3>Comments</h3>
<temp:loop data=comment count=5 id=aid title=username><a href="index.aspx?id=<temp:id/>"><temp:title/></a>: <temp:content/><br />
</temp:loop>
<h3>Links</h3>
<temp:loop data=links count=10 id=url title=sitename><a href="<temp:id/>" title="<temp:info/>"><temp:title/></a><br />
</temp:loop>
<p><temp:online/></p></div>
<div id="main">
<temp:loop data=article count=0 id=id title=title><div class="article" style="background:<temp:bgcolor/>"><h2><a href="index.aspx?id=<temp:id/>"><temp:title/></a></h2>
<p><temp:content/></p>
<p><temp:date/> <temp:time/> | <a href="index.aspx?class=<temp:class/>"><temp:classname/></a> | <temp:writer/> | hits <temp:hit/> | comments <temp:comment/></p>
<loop:comment/></div>
</temp:loop>
<temp:page/>
</div>
<div id="foot"><temp:footer/></div>', '<div class="comments"><temp:loop data=comment count=0><p><b><temp:writer/></b> <temp:date/> <temp:time/>: <temp:content/></p>
</temp:loop></div>');
insert into temp (tempname, uit, template, list_comment) values ('plain', 1, '<h1>Plain blog</h1><p><a href="index.aspx">Home</a> <temp:style/></p>
<temp:loop data=article count=0 id=id title=title><div style="background:<temp:bgcolor/>"><h3><a href="index.aspx?id=<temp:id/>"><temp:title/></a> <temp:date/></h3><temp:content/>
<loop:comment/></div>
</temp:loop>
<temp:page/>
<temp:loop data=class count=10 id=id title=classname><a href="index.aspx?class=<temp:id/>"><temp:title/></a>
</temp:loop>
<temp:calendar/><p><temp:online/> <temp:footer/></p>', '<temp:loop data=comment count=0><p><temp:writer/>: <temp:content/></p>
</temp:loop>');
