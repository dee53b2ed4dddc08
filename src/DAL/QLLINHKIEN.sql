-- Run inside database QLLINHKIEN.
create table MATHANG
(
	MaMH varchar(10) primary key,
	TenMH nvarchar(100)
)
go
create table KHUYENMAI
(
	MaMH varchar(10) references MATHANG(MaMH),
	NgayBatDau datetime,
	NgayKetThuc datetime,
	GiamGia float,
	Tang nvarchar(100),
	primary key (MaMH, NgayBatDau, NgayKetThuc)
)
go
create proc insertKM @mamh varchar(10), @ngaybatdau datetime, @ngayketthuc datetime, @giamgia float, @tang nvarchar(100)
as
	insert into KHUYENMAI values (@mamh, @ngaybatdau, @ngayketthuc, @giamgia, @tang)
go
-- The _prev dates and those of deleteKM come as dd/mm/yyyy text, as load() shows them.
create proc updateKM @mamh_prev varchar(10), @ngaybatdau_prev varchar(10), @ngayketthuc_prev varchar(10),
	@mamh varchar(10), @ngaybatdau datetime, @ngayketthuc datetime, @giamgia float, @tang nvarchar(100)
as
	update KHUYENMAI set MaMH = @mamh, NgayBatDau = @ngaybatdau, NgayKetThuc = @ngayketthuc, GiamGia = @giamgia, Tang = @tang
	where MaMH = @mamh_prev and NgayBatDau = convert(datetime, @ngaybatdau_prev, 103) and NgayKetThuc = convert(datetime, @ngayketthuc_prev, 103)
go
create proc deleteKM @mamh varchar(10), @ngaybatdau varchar(10), @ngayketthuc varchar(10)
as
	delete from KHUYENMAI
	where MaMH = @mamh and NgayBatDau = convert(datetime, @ngaybatdau, 103) and NgayKetThuc = convert(datetime, @ngayketthuc, 103)
go
insert into MATHANG values ('LK01', N'Điện trở 10kΩ'), ('LK02', N'Tụ điện 100µF'),
	('LK03', N'Transistor C1815'), ('LK04', N'Vi điều khiển ATmega328P'), ('LK05', N'Cảm biến DHT11')
go
