namespace Net.HtmlUI { class P {} }
